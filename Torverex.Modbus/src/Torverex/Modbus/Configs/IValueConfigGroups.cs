using System.Collections.Generic;

namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// The groups of a device configuration's values, one of them the default group.
    /// </summary>
    public interface IValueConfigGroups
    {
        string DefaultGroupIdentifier { get; set; }

        bool AddGroup(IValueConfigGroup valueConfigGroup);

        List<IValueConfigGroup> GetValueConfigGroups();

        IValueConfigGroup GetGroup(string identifier);

        IValueConfigGroup GetDefaultGroup();

        bool RemoveGroup(string identifier);

        bool ContainsValueConfig(string valueIdentifier);
    }
}
