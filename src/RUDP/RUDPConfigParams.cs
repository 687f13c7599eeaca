/*
 * Holds tuning values for a reliable UDP layer, each starting from a field default, and can
 * overwrite them from an XML file. LoadConfig opens the file, walks three Param sections and hands
 * each node to SetValuesFromXml together with its target: this instance, the NegotiateParams in
 * syn_negociate_parameters, or the ConnectivityParams in connectivity_parameters. SetValuesFromXml
 * finds the property named by the node's name attribute through reflection. It parses value,
 * minValue, maxValue and default in the invariant culture, then stores either the value or the
 * default. Parameters absent from the file keep their field defaults.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Globalization;

using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP
{
    public class RUDPConfigParams
    {
        /// <summary>
        /// The nested objects are created up front so LoadConfig can fill them in place; replacing
        /// one through its setter after loading discards the values read into it.
        /// </summary>
        NegotiateParams syn_negociate_parameters = new NegotiateParams();
        ConnectivityParams connectivity_parameters = new ConnectivityParams();
        /// <summary>
        /// These initializers are the values in force when no file is loaded, or when the file has
        /// no Param for that property.
        /// </summary>
        int negotiation_algorithm = 1;
        int close_wait_timeout = 1000;
        int max_number_of_retries = 3;
        int time_between_retries = 3000;
        float retry_curve_shape = 1.0f;
        int max_time_between_retries = 40000;
        int inactivity_timeout = 25000;
        int delayed_ack_timeout = 75;
        int close_processing_mode = 1;
        uint max_user_tx_data_size = 10000;
        uint max_user_rx_data_size = 10000;
        int max_incoming_msg_queue_size = 10;
        int max_outgoing_msg_queue_size = 10;
        int list_of_valid_client_addresses;

        /// <summary>
        /// A null path leaves every value unchanged and returns without error. Params are applied
        /// in document order, so a name repeated in one section ends with the last value or default
        /// written. Any failure inside the try is rethrown as a CommonCommunicationException with
        /// code CfgFileLoadFailed and the original exception as inner exception. That covers
        /// opening the file, XML parsing, a missing attribute, an unknown property name, a bad
        /// number and an unsupported type.
        /// </summary>
        public void LoadConfig(string configFilePath)
        {
            if (configFilePath != null)
            {
                try
                {
                    // The using block closes the file even when a Param fails partway, but values
                    // set before the failure stay applied.
                    using (FileStream fileStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
                    {
                        XmlDocument document = new XmlDocument();
                        // With no resolver, the loader fetches no external resources, such as a
                        // referenced DTD, while reading the file.
                        document.XmlResolver = null;
                        document.Load(fileStream);

                        // The root element must be RUDPConfigParameters; a section that is absent
                        // yields no nodes and changes nothing.
                        foreach (XmlNode node in document.SelectNodes("RUDPConfigParameters/ConfigurationParameters/Param"))
                        {
                            // Top-level Param names must match this class's property names
                            // exactly, for example CloseWaitTimeout.
                            SetValuesFromXml(node, this);
                        }

                        foreach (XmlNode node in document.SelectNodes("RUDPConfigParameters/NegotiationParameters/Param"))
                        {
                            // Names here are matched against NegotiateParams properties, which are
                            // lowercase with underscores, such as maximal_fragment_size.
                            SetValuesFromXml(node, syn_negociate_parameters);
                        }

                        foreach (XmlNode node in document.SelectNodes("RUDPConfigParameters/ConnectivityParameters/Param"))
                        {
                            SetValuesFromXml(node, connectivity_parameters);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.CfgFileLoadFailed, ex);
                }
            }
        }

        /// <summary>
        /// Dispatches on the property's declared type: int, float and uint are handled, and
        /// anything else throws CfgParamTypeNotSupported. The lookup is case-sensitive and includes
        /// non-public instance properties. An unknown name leaves info null, so reading
        /// PropertyType throws.
        /// </summary>
        private static void SetValuesFromXml(XmlNode node, object obj)
        {
            PropertyInfo info = obj.GetType().GetProperty(node.Attributes["name"].Value,
                                                          BindingFlags.Instance | BindingFlags.Public |
                                                          BindingFlags.NonPublic);

            if (info.PropertyType == typeof(int))
            {
				// read the value according to configuration
                int readValue = Int32.Parse(node.Attributes["value"].Value, CultureInfo.InvariantCulture);
                int minValue  = Int32.Parse(node.Attributes["minValue"].Value, CultureInfo.InvariantCulture);
                int maxValue  = Int32.Parse(node.Attributes["maxValue"].Value, CultureInfo.InvariantCulture);
                int IntDefault= Int32.Parse(node.Attributes["default"].Value, CultureInfo.InvariantCulture);
                // An out-of-range value is replaced by the default rather than clamped, both
                // bounds are inclusive, and the default itself is not range-checked. Example:
                // minValue 100, maxValue 5000, default 1000; value 9000 stores 1000, while value
                // 4000 stores 4000.
                int value     = (readValue < minValue  || readValue > maxValue) ? IntDefault : readValue;
                info.SetValue(obj, value, null);
            }
            else if (info.PropertyType == typeof(float))
            {
                // The invariant culture means the file must use a dot as decimal separator, for
                // example 1.5.
                float readValue = Single.Parse(node.Attributes["value"].Value, CultureInfo.InvariantCulture);
                float minValue = Single.Parse(node.Attributes["minValue"].Value, CultureInfo.InvariantCulture);
                float maxValue = Single.Parse(node.Attributes["maxValue"].Value, CultureInfo.InvariantCulture);
                float FloatDefault = Single.Parse(node.Attributes["default"].Value, CultureInfo.InvariantCulture);
                float value = (readValue >= minValue && readValue <= maxValue) ? readValue : FloatDefault;
                info.SetValue(obj, value, null);
            }
            else if (info.PropertyType == typeof(uint))
            {
                // UInt32.Parse rejects a negative text such as -1 with an OverflowException, which
                // LoadConfig reports as a load failure.
                uint readValue = UInt32.Parse(node.Attributes["value"].Value, CultureInfo.InvariantCulture);
                uint minValue = UInt32.Parse(node.Attributes["minValue"].Value, CultureInfo.InvariantCulture);
                uint maxValue = UInt32.Parse(node.Attributes["maxValue"].Value, CultureInfo.InvariantCulture);
                uint UInt32Default = UInt32.Parse(node.Attributes["default"].Value, CultureInfo.InvariantCulture);
                uint value = (readValue < minValue || readValue > maxValue) ? UInt32Default : readValue;
                info.SetValue(obj, value, null);
            }
            else
            {
                // Not implemented type
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CfgParamTypeNotSupported);
            }
        }

        public NegotiateParams SynNegociateParameters
        {
            get { return syn_negociate_parameters; }
            set { syn_negociate_parameters = value; }
        }

        public ConnectivityParams ConnectivityParameters
        {
            get { return connectivity_parameters; }
            set { connectivity_parameters = value; }
        }

        public int NegotiationAlgorithm
        {
            get { return negotiation_algorithm; }
            set { negotiation_algorithm = value; }
        }

        public int CloseWaitTimeout
        {
            get { return close_wait_timeout; }
            set { close_wait_timeout = value; }
        }

        public int MaxNumberofRetries
        {
            get { return max_number_of_retries; }
            set { max_number_of_retries = value; }
        }

        public int TimeBetweenRetries
        {
            get { return time_between_retries; }
            set { time_between_retries = value; }
        }

        /// <summary>
        /// RetryCurveShape is the only float setting here and goes through the float branch of
        /// SetValuesFromXml.
        /// </summary>
        public float RetryCurveShape
        {
            get { return retry_curve_shape; }
            set { retry_curve_shape = value; }
        }

        public int MaxTimeBetweenRetries
        {
            get { return max_time_between_retries; }
            set { max_time_between_retries = value; }
        }

        public int InactivityTimeout
        {
            get { return inactivity_timeout; }
            set { inactivity_timeout = value; }
        }

        public int DelayedAckTimeout
        {
            get { return delayed_ack_timeout; }
            set { delayed_ack_timeout = value; }
        }

        public int CloseProcessingMode
        {
            get { return close_processing_mode; }
            set { close_processing_mode = value; }
        }

        /// <summary>
        /// The two data-size limits are uint, so their Param entries are parsed as UInt32 and
        /// cannot hold negative values.
        /// </summary>
        public uint MaxUserTxDataSize
        {
            get { return max_user_tx_data_size; }
            set { max_user_tx_data_size = value; }
        }

        public uint MaxUserRxDataSize
        {
            get { return max_user_rx_data_size; }
            set { max_user_rx_data_size = value; }
        }

        public int MaxIncomingMsgQueueSize
        {
            get { return max_incoming_msg_queue_size; }
            set { max_incoming_msg_queue_size = value; }
        }

        public int MaxOutgoingMsgQueueSize
        {
            get { return max_outgoing_msg_queue_size; }
            set { max_outgoing_msg_queue_size = value; }
        }
        public int ListofValidClientAddresses
        {
            get { return list_of_valid_client_addresses; }
            set { list_of_valid_client_addresses = value; }
        }
    }

    #region TestClass

    /// <summary>
    /// Defaults for three negotiation values; their lowercase property names are the names the
    /// NegotiationParameters section of the file must use.
    /// </summary>
    public class NegotiateParams
    {
        int _maximal_number_of_outstanding_unacknowledged_fragment = 1;
        int _maximal_fragment_size = 256;
        int _sequenced_delivery_mode = 1;

        public int maximal_number_of_outstanding_unacknowledged_fragment
        {
            get { return _maximal_number_of_outstanding_unacknowledged_fragment; }
            set { _maximal_number_of_outstanding_unacknowledged_fragment = value; }
        }

        
        public int maximal_fragment_size
        {
            get { return _maximal_fragment_size; }
            set { _maximal_fragment_size = value; }
        }

        public int sequenced_delivery_mode
        {
            get { return _sequenced_delivery_mode; }
            set { _sequenced_delivery_mode = value; }
        }
    }

    /// <summary>
    /// Defines ConnectivityParams class which supports server mode configuration parameters. 
    /// </summary>
    public class ConnectivityParams
    {
        /// <summary>
        /// Gets or sets the value for openTimeout
        /// </summary>
        public int OpenTimeout
        {
            get { return open_timeout; }
            set { open_timeout = value; }
        }  
        /// <summary>
        /// The connectivity fields have no initializer, so each stays 0 unless the
        /// ConnectivityParameters section sets it.
        /// </summary>
        int open_timeout;

        /// <summary>
        /// Gets or sets the value for closeTimeout
        /// </summary>
        public int CloseTimeout
        {
            get { return close_timeout; }
            set { close_timeout = value; }
        }
        int close_timeout;

        /// <summary>
        /// Gets or sets the value for sendTimeout
        /// </summary>
        public int SendTimeout
        {
            get { return send_timeout; }
            set { send_timeout = value; }
        }
        int send_timeout;

        /// <summary>
        /// Gets or sets the value for receiveTimeout
        /// </summary>
        public int ReceiveTimeout
        {
            get { return receive_timeout; }
            set { receive_timeout = value; }
        }
        int receive_timeout;

        /// <summary>
        /// Gets or sets the value for maxBufferPoolSize
        /// </summary>
        public int MaxBufferPoolSize
        {
            get { return max_buffer_pool_size; }
            set { max_buffer_pool_size = value; }
        }
        int max_buffer_pool_size;

        /// <summary>
        /// Gets or sets the value for maxBufferSize
        /// </summary>
        public int MaxBufferSize
        {
            get { return max_buffer_size; }
            set { max_buffer_size = value; }
        }
        int max_buffer_size;
    }

    #endregion

}
