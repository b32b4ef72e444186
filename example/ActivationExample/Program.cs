/*
 * Builds a WPF application whose single window hosts a QlmActivationControl set up with a product
 * identity and a licence web service address, then runs it. Activation results are written into
 * the window title, and the control's close request closes the window, which ends app.Run.
 */
using System;
using System.Windows;
using QlmWpfControls;

namespace ActivationExample
{
    public static class Program
    {
        /// <summary>
        /// WPF needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The control's default logo is a pack://application URI, which needs the Application first.
            var app = new Application();
            var window = new Window { Title = "Activation Example", Width = 520, Height = 360 };

            var control = new QlmActivationControl
            {
                QlmProductID = 1,
                QlmProductName = "Activation Example",
                QlmMajorVersion = 1,
                QlmMinorVersion = 0,
                QlmGUID = "{6F1C2A3E-8B4D-4E5F-9A7B-1C2D3E4F5A6B}",
                QlmWebServiceUrl = "http://localhost:8080/qlmservice.asmx"
            };
            control.QlmActivate += (sender, e) => window.Title = string.Format("Valid: {0} ({1})", e.QlmIsLicenseValid, e.QlmLicenseStatus);
            control.QlmClose += (sender, e) => window.Close();

            window.Content = control;
            app.Run(window);
        }
    }
}
