namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// Service and depot-only operations, including identity changes, certificates and recovery.
    /// </summary>
    public interface IDepotSequenceManager
    {
        // Force writing all writable blocks on radio, including the blocks that can't be modified in servicing scenario
        void ForceWriteDevice(PbaObject writePBA, ushort sessionID);

        // Force writing all writable blocks on radio, including the blocks that can't be modified in both servicing scenario and in depot scenario
        void DepotForceWriteDevice(PbaObject writePBA,ushort sessionID);

        //for serial number update
        void UpdateSerialNumber(string serialNumber);

        //factory reset
        void FactoryReset();

        // Unkill radio
        void UnkillRadio(byte[] authenticationValue);

        // Read unkill challenge value
        byte[] ReadUnkillChallengeValue();

        // update radio IME type
        void UpdateIMEType(byte ime);

        // Update radio datecode
        void UpdateDateCode(byte[] datecode, ushort source);

        /// <summary>
        /// Runs the CBI programming step on the device.
        /// </summary>
        void CBIProgramme();

        /// <summary>
        /// Enrolls the base certificate; the timeout bounds the wait.
        /// </summary>
        void EnrollBaseCertificate(int timeout);

        /// <summary>
        /// Network settings are given so the device can reach the enrolment servers and sync time.
        /// </summary>
        void EnrollAllCertificate(string ssid, string password, byte securityType, string firstNTPServer, string secondNTPServer, int timeout);

        void EnrollWiFiCertificate(string ssid, string password, byte securityType, string firstNTPServer, string secondNTPServer, int timeout);

        void ConnectToWiFiAccessPoint(string ssid, string password, byte securityType);

        byte[] ReadCMFESN();

        void EraseCertificateCN();    
    }
}
