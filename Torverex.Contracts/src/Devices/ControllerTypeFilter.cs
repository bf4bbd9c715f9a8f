/*
 * Values passed to the params filters of IControllerInfos and IDevices to select controllers by
 * model.
 */
namespace Torverex.Contracts.Devices
{
    public enum ControllerTypeFilter
    {
        Butler,
        ButlerS2,
        ButlerXt,
        ButlerXt2,
        ButlerPro,
        ButlerProEpix,
        Eth2Dali,
        Lce2,
        Lce3,
        SymplDmxNode,
        SymplEpixNode,
        SymplInputNode,
        SymplRelayNode,
        SymplEbusNode,
        SymplSerialNode,
        SymplDaliNode,
        DotXlqPixelDistributor,
        AlDotPxlDistributorSp,
        AlDotXsPxlDistributorSp,
        AlDotPxlDistributorMp,
        AlDotXsPxlDistributorMp,
        SymplDmxProNode,
        SymplEpixProNode,
        SymplEssentialNode,
        SymplEssential2Node,
        SymplDmxPureNode,
        SymplFastDmxNode,
        SymplBridge,
        SymplPixelNode,
        LocalSerialPort,
        SymplTraceController,
        PixelDistributorPro8,

        /// <summary>
        /// These All entries name whole families rather than single models. Because they are
        /// declared last, they take the highest numbers, so inserting a model above them changes
        /// their underlying values.
        /// </summary>
        AllButlers,
        AllSympls,
        AllDotDistributors,
        AllEbusControllers,
        AllDaliControllers,
        AllBrisaBexlers
    }
}
