namespace Torverex.License.Contracts.Internal
{
    /// <summary>
    /// The interface through which a licensed feature is used. The licence manager keeps one
    /// feature set per interface: <see cref="Rest"/> for the web API, <see cref="Script"/> for user
    /// scripts.
    /// </summary>
    /// <remarks>
    /// The script API names its interface in several ways (by the API group a member belongs to);
    /// all of them are the scripting interface and share its value.
    /// </remarks>
    public enum LicenseApi
    {
        Undefined = 0,
        Rest = 1,
        Script = 2,

        REST = Rest,

        Scripting = Script,
        SympholightScripting = Script,
        Sympholight = Script,
        Api = Script,
        Api7_1 = Script,
        Api_SchedulerJob = Script,
        ApplicationProperties = Script,
        Basic = Script,
        Client = Script,
        Core = Script,
        DevicesApi = Script,
        GetCurrent = Script,
        Getter = Script,
        IRdmControllerMembersAsReadonly = Script,
        Rdm = Script,
        Runtime = Script,
        System = Script,
    }
}
