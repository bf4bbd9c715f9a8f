/*
 * Holds four capability flags for an ENet2 device, fixed at construction and exposed through
 * read-only properties. The parameterless constructor turns DMX encryption on and the other three
 * flags off, and ENet2ConfigurationRule returns that default for any device type it has no entry
 * for.
 */
namespace Torverex.Devices
{
	internal sealed class ENet2Configuration
	{
        private readonly bool m_UsesDmxEncryption;
        private readonly bool m_IsNewEncryption;
        private readonly bool m_RequiresSyncFrame;
        private readonly bool m_SupportsEpix;

		public ENet2Configuration()
			: this(true, false, false, false)
		{

		}

        public ENet2Configuration(bool usesDmxEncryption, bool isNewEncryption, bool requiresSyncFrame, bool supportsEpix)
        {
            m_UsesDmxEncryption = usesDmxEncryption;
            m_IsNewEncryption = isNewEncryption;
            m_RequiresSyncFrame = requiresSyncFrame;
            m_SupportsEpix = supportsEpix;
        }

		public bool UsesDmxEncryption 
        {
            get
            {
                return m_UsesDmxEncryption;
            }
        }

		public bool IsNewEncryption 
        {
            get
            {
                return m_IsNewEncryption;
            }
        }

		public bool RequiresSyncFrame 
        {
            get
            {
                return m_RequiresSyncFrame;
            }
        }

		public bool SupportsEpix 
        {
            get
            {
                return m_SupportsEpix;
            }
        }
    }
}
