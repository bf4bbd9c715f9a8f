/*
 * Creates ShowInformationImpl runtime objects for the ShowInformation content type, giving each
 * instance the date-time provider held by this factory.
 */
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects;

namespace Torverex.OldRenderEngine.Sequencer.Engine {

    public class ShowInformationFactory : ContentObjectFactory {

        /// <summary>
        /// This provider is set once in the constructor and passed to every instance the factory
        /// creates.
        /// </summary>
        private readonly IDateTimeProvider _provider;

        public ShowInformationFactory(IDateTimeProvider dateTimeProvider) : base(ShowInformation.Type) {
            _provider = dateTimeProvider;
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, System.Guid id,
            object designTimeObjectIdentificator) {
            return new ShowInformationImpl(owner, id, designTimeObjectIdentificator, _provider);
        }
    }

}
