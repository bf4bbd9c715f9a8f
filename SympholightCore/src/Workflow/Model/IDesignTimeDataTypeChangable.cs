namespace SympholightCore.Workflow.Model
{
    using Torverex.Contracts.Internal.EventArgs;
    using SympholightCore.Workflow.Model.DataTypes;

    /// <summary>
    /// Implemented by ports and properties whose data type can be switched; the new type comes from
    /// AvailableDataTypes.
    /// </summary>
    public interface IDesignTimeDataTypeChangable
    {
        /// <summary>
        /// The currently assigned data type
        /// </summary>
        IBlockDataType CurrentDataType { get; set; }

        /// <summary>
        ///     An array of data types that can be used for this content.
        /// </summary>
        IBlockDataType[] AvailableDataTypes { get; }

        /// <summary>
        ///     Occurs when the data type is changed.
        /// </summary>
        event System.EventHandler<ValueChangedEventArgs<IBlockDataType>> DataTypeChanged;
    }
}
