/*
 * Gives scripts access to DALI lines and configurations. DaliLines forwards each call to the
 * locator's DALI access provider without checks, so the provider's results, including null, pass
 * straight through.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System;

	using Torverex.Contracts.Dali;
	using Torverex.Sympholight.Scripting.Management;
	using global::License.Attributes;

	[ScriptLicense(License.Contracts.Internal.LicenseOptions.DaliModifyScriptNoException)]
	internal sealed class Dali : IDali, IDisposable
	{
		public void Dispose()
		{
		}

		/// <summary>
		/// Created once for each Dali instance and then kept.
		/// </summary>
		public IDaliLines Lines { get; } = new DaliLines();

		public IDaliConfigurations Configurations { get; } = new DaliConfigurations();
	}

	internal sealed class DaliLines : IDaliLines
	{
		/// <summary>
		/// Read from the provider on each access, so the value is never cached.
		/// </summary>
		public int Count => ScriptServiceLocator.DaliAccessProvider.LinesCount;

		public ILine GetById(Guid id)
		{
			return ScriptServiceLocator.DaliAccessProvider.LinesGetById(id);
		}

		public ILine GetByIdentifier(string identifier)
		{
			return ScriptServiceLocator.DaliAccessProvider.LinesGetByIdentifier(identifier);
		}

		public ILine[] GetAllLines()
		{
			return ScriptServiceLocator.DaliAccessProvider.LinesGetAllLines();
		}
	}
}
