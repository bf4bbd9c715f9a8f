namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Receives the changes published for one repository.
	/// </summary>
	public interface IRepositorySubscriptionObserver
	{
		string RepositoryIdentifier { get; }

		/// <summary>
		/// Gets a value indicating whether the repository's objects are created and deleted by the
		/// store's messages.
		/// </summary>
		bool IsDatabaseManaged { get; }

		void OnClear();

		void OnPropertyChangeCommit();

		void OnObjectCreated( string type, string objectIdentifier );

		void OnObjectDeleted( string objectIdentifier );

		void OnObjectCommand( string objectIdentifier, string command );

		void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, string value );

		void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, bool value );

		void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, long value );

		void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, double value );

		void OnPropertyChanging( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier, byte[] value );

		void OnPropertyDeleting( string objectIdentifier, string namespaceIdentifier, string propertyIdentifier );

		void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, string value );

		void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, bool value );

		void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, long value );

		void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, double value );

		void OnPropertySetValueChanging( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, byte[] value );

		void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, string value );

		void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, bool value );

		void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, long value );

		void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, double value );

		void OnPropertySetValueDeleting( string objectIdentifier, string namespaceIdentifier, string propertySetIdentifier, byte[] value );
	}
}
