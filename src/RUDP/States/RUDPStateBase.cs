/*
 * Supplies the defaults for every connection state. Each operation throws NotImplementedException,
 * so a state supports only what it overrides, and ChangeState hands the new state to the
 * connection. Subclasses set SockState in their constructors, since the setter is closed to other
 * classes.
 */
using System;

namespace Pritatro.Common.Communication.RUDP.States
{
    internal abstract class RUDPStateBase : IRUDPState
    {
        private RUDPSockState _sockState;
        public RUDPSockState SockState
        {
            get => _sockState;
            protected set => _sockState = value;
        }

        public virtual bool ActiveOpen(RUDPConnection connection)
        {
            throw new NotImplementedException();
        }

        public virtual void PassiveOpen(RUDPConnection connection)
        {
            throw new NotImplementedException();
        }

        public virtual void Close(RUDPConnection connection)
        {
            throw new NotImplementedException();
        }

        public virtual void Synchronize(RUDPConnection connection)
        {
            throw new NotImplementedException();
        }

        public virtual void Acknowledge(RUDPConnection connection)
        {
            throw new NotImplementedException();
        }

        public virtual int Send(RUDPConnection connection, RUDPPacket packet)
        {
            throw new NotImplementedException();
        }

        public virtual void Receive(RUDPConnection connection, RUDPPacket packet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The close state overrides this to drop moves to CLOSE_WAIT; the others forward it
        /// unchanged.
        /// </summary>
        public virtual void ChangeState(RUDPConnection connection, IRUDPState state)
        {
            connection.ChangeState(state);
        }
    }
}
