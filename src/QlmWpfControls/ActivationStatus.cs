namespace QlmWpfControls {
	public enum ActivationStatus {
		/// <summary>
		/// Activé(e)
		/// </summary>
		eActivated,
		/// <summary>
		/// Activation en cours
		/// </summary>
		eActivationInProgress,
		/// <summary>
		/// Non activé(e)
		/// </summary>
		eNotActivated,
		/// <summary>
		/// Déjà activé(e)
		/// </summary>
		eAlreadyActivated,
		/// <summary>
		/// Erreur d'activation
		/// </summary>
		eActivationError
	}
}
