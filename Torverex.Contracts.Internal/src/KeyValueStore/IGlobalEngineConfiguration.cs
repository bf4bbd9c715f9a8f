using System;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// The engine configuration properties that apply to every engine instance.
	/// </summary>
	public interface IGlobalEngineConfiguration
	{
		event EventHandler<EngineConfigurationPropertyChangedEventArgs<string>> GlobalStringPropertyChanged;

		event EventHandler<EngineConfigurationPropertyChangedEventArgs<bool>> GlobalBoolPropertyChanged;

		event EventHandler<EngineConfigurationPropertyChangedEventArgs<double>> GlobalDoublePropertyChanged;

		event EventHandler<EngineConfigurationPropertyChangedEventArgs<long>> GlobalLongPropertyChanged;

		event EventHandler<EngineConfigurationPropertyChangedEventArgs<byte[]>> GlobalBinaryPropertyChanged;

		bool GetProperty( string propertyIdentifier, out string propertyValue );

		bool GetProperty( string propertyIdentifier, out bool propertyValue );

		bool GetProperty( string propertyIdentifier, out double propertyValue );

		bool GetProperty( string propertyIdentifier, out long propertyValue );

		bool GetProperty( string propertyIdentifier, out byte[] propertyValue );

		void SetProperty( string propertyIdentifier, string propertyValue );

		void SetProperty( string propertyIdentifier, bool propertyValue );

		void SetProperty( string propertyIdentifier, double propertyValue );

		void SetProperty( string propertyIdentifier, long propertyValue );

		void SetProperty( string propertyIdentifier, byte[] propertyValue );

		void DeleteProperty( string propertyIdentifier );
	}
}
