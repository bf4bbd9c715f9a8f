/*
 * Base for optional ballast extensions: each keeps the ballast it extends in Base, frees its own
 * properties in Dispose and receives forwarded property change events.
 */
namespace Torverex.Dali.Engine
{
    using System;


    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    internal abstract class DaliConfigBallastExtension : IDisposable
    {
        public readonly DaliConfigBallast Base;

        protected DaliConfigBallastExtension(DaliConfigBallast @base)
        {
            this.Base = @base;
        }

        public abstract void Dispose();

        public abstract void OnPropertyChanged(DaliDevicePropertyEventArgs e);
    }
}
