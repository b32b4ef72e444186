/*
 * Makes an object expandable, so its own properties show as child entries, filtered by the
 * requested attributes.
 */
namespace ActivationUi
{
    using System;
    using System.ComponentModel;

    internal class PropertyExpansionConverter : ExpandableObjectConverter
    {
        public override System.ComponentModel.PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            // Descriptors come from the value itself; the context is never consulted.
            return TypeDescriptor.GetProperties(value, attributes);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    } 
}
