/*
 * Numbers the controller kinds a filter can select: 0 to 31 are single models, and 32 to 37 are
 * group entries whose names span several models.
 */
namespace Torverex.Devices.DeviceManagement
{
    public enum ControllerTypeFilter : int
    {
        Butler = 0,
        ButlerS2 = 1,
        ButlerXt = 2,
        ButlerXt2 = 3,
        ButlerPro = 4,
        ButlerProEpix = 5,
        Eth2Dali = 6,
        Lce2 = 7,
        Lce3 = 8,
        SymplDmxNode = 9,
        SymplEpixNode = 10,
        SymplInputNode = 11,
        SymplRelayNode = 12,
        SymplEbusNode = 13,
        SymplSerialNode = 14,
        SymplDaliNode = 15,
        DotXlqPixelDistributor = 16,
        AlDotPxlDistributorSp = 17,
        AlDotXsPxlDistributorSp = 18,
        AlDotPxlDistributorMp = 19,
        AlDotXsPxlDistributorMp = 20,
        SymplDmxProNode = 21,
        SymplEpixProNode = 22,
        SymplEssentialNode = 23,
        SymplEssential2Node = 24,
        SymplDmxPureNode = 25,
        SymplFastDmxNode = 26,
        SymplBridge = 27,
        SymplPixelNode = 28,
        LocalSerialPort = 29,
        SymplTraceController = 30,
        PixelDistributorPro8 = 31,

        /// <summary>
        /// The group values are plain numbers, not bit unions of the model values. Membership in a
        /// group cannot be tested by masking.
        /// </summary>
        AllButlers = 32,
        AllSympls = 33,
        AllDotDistributors = 34,
        AllEbusControllers = 35,
        AllDaliControllers = 36,
        AllBrisaBexlers = 37,
    }
}
