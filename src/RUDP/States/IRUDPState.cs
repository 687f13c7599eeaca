namespace Pritatro.Common.Communication.RUDP.States
{
    /// <summary>
    /// One state of a connection: what opening, closing, sending and receiving do in it.
    /// </summary>
    internal interface IRUDPState
    {
        RUDPSockState SockState { get; }

        bool ActiveOpen(RUDPConnection connection);

        void PassiveOpen(RUDPConnection connection);

        void Close(RUDPConnection connection);

        void Synchronize(RUDPConnection connection);

        void Acknowledge(RUDPConnection connection);

        int Send(RUDPConnection connection, RUDPPacket packet);

        void Receive(RUDPConnection connection, RUDPPacket packet);

        void ChangeState(RUDPConnection connection, IRUDPState state);
    }
}
