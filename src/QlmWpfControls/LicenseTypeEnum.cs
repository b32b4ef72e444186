namespace QlmWpfControls {
	public enum LicenseTypeEnum {
		/// <summary>
		/// The computer ID is the computer's name
		/// </summary>
		ComputerName,
		/// <summary>
		/// The computer ID is set by the user
		/// </summary>
		UserDefined
	}
}
