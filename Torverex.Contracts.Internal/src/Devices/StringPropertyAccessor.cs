/*
 * String accessor that StringPropertyDescriptor.GetAccessor returns; its setter cuts values longer
 * than the descriptor's MaxLength.
 */
namespace Torverex.Contracts.Internal.Devices
{
    internal sealed class StringPropertyAccessor : PropertyAccessor<string>
    {
        #region CTOR

        public StringPropertyAccessor( PropertyDescriptor<string> descriptor ) : base( descriptor )
        {
			// Nothing to do
        } 

        #endregion

		#region Overrides of PropertyAccessor<string>

		public override string Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// Assigning a string equal to the stored one changes nothing.
				if (base.Value != value)
				{
					var descriptor = Descriptor as StringPropertyDescriptor;

					if (descriptor != null)
					{
						// A null MaxLength, or a descriptor of another type, stores the value as
						// given.
						if (descriptor.MaxLength != null)
						{
							var maxLen = descriptor.MaxLength.Value;

							if (value != null && value.Length > maxLen)
							{
								// Example: with MaxLength 5, "Sunrise" is stored as "Sunri".
								base.Value = value.Substring(0, maxLen);
								return;
							}
						}
					}

					base.Value = value;
				}
			}
		}

		#endregion
    }
}
