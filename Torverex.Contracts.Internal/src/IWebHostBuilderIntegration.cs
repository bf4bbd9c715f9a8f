namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// The interface for an integration of the SYMPHOLIGHT BACKEND with .NET core's concept of WebHostBuilder.
	/// </summary>
	public interface IWebHostBuilderIntegration
	{
        /// <summary>
        /// Starts the webserver with the given arguments.
        /// </summary>
        /// <param name="args">The arguments to process.</param>
        void Start(string[] args);

        /// <summary>
        /// Shuts the webserver instance down.
        /// </summary>
        void Stop(); 	
		
		/// <summary>
        /// Returns true if the WebHostBuilderIntegration is started successfully.
        /// </summary>
		bool IsRunning { get; }
    }
}
