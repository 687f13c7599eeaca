/*
 * Creates the four timers of one connection and registers each with the shared timer controller,
 * which checks them on every pass. The retransmission and delayed-ACK timers run from creation and
 * pass their ticks to the flow control. The inactivity and close-wait timers stay stopped until
 * StartInactivityTimer or StartCloseWaitTimer, and the config held here supplies their intervals.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.RUDP
{
    internal class RUDPTimerPool
    {
        private readonly RUDPFlowControl  _flowControl;
        private readonly RUDPTimerController _timeController;

        private RUDPHighAccurateTimer retransmissionTimer;
        private RUDPHighAccurateTimer delayACKTimer;
        private RUDPHighAccurateTimer closeWaitTimer;
        private RUDPHighAccurateTimer inactivityTimer;

        private RUDPConfigParams _configParams;

        public RUDPTimerPool(RUDPConfigParams configParams,
                             RUDPFlowControl flowControl,
                             RUDPTimerController timeController)
        {
            _configParams = configParams;
            _flowControl = flowControl;
            _timeController = timeController;

            CreateInactivityTimer();
            CreateRetransmissionTimer();
            CreateDelayACKTimer();
            CreateCloseWaitTimer();
        }

        private RUDPHighAccurateTimer CreateInactivityTimer()
        {
            // The deadline is set from this fixed interval, 40 s ahead on the microsecond clock,
            // but the timer is not started; ResetInactivityTimer later puts in the configured
            // value.
            inactivityTimer = new RUDPHighAccurateTimer("Inactivity Timer",
                40000000,
                InactivityTimerCallback);

            _timeController.RegisterTimer(inactivityTimer);

            inactivityTimer.Reset();

            return inactivityTimer;
        }

        private RUDPHighAccurateTimer CreateRetransmissionTimer()
        {
            retransmissionTimer = new RUDPHighAccurateTimer("Retransmission Timer",
                10000,
                _flowControl.RetransmissionTimerCallback);

            _timeController.RegisterTimer(retransmissionTimer);

            // Started without Reset, so its deadline is 0 and it fires on the controller's first
            // pass. Its 10000 microsecond interval is shorter than the controller's 100 ms pass,
            // so it fires on every pass after that.
            retransmissionTimer.Start();

            return retransmissionTimer;
        }

        private RUDPHighAccurateTimer CreateDelayACKTimer()
        {
            delayACKTimer = new RUDPHighAccurateTimer("Delay ACK Timer",
                10000,
                _flowControl.DelayACKTimerCallback);

            _timeController.RegisterTimer(delayACKTimer);

            // Like the retransmission timer, it fires on the first pass and on each one after.
            delayACKTimer.Start();

            return delayACKTimer;
        }

        private RUDPHighAccurateTimer CreateCloseWaitTimer()
        {
            closeWaitTimer = new RUDPHighAccurateTimer("Close Wait Timer",
                _configParams.CloseWaitTimeout * 1000,
                _flowControl.Connection.CloseWaitTimerCallback);

            _timeController.RegisterTimer(closeWaitTimer);

            return closeWaitTimer;
        }

        public void StartCloseWaitTimer()
        {
            TraceLogger.Instance.WriteVerbose("RUDP Timer: Clost Wait Timer started!");
            // The interval is read from the config again at start, so a config given to
            // UpdateConfigParams after construction is used. A CloseWaitTimeout of 3 gives 3000.
            closeWaitTimer.Interval =
                _configParams.CloseWaitTimeout *
                1000;
            closeWaitTimer.Reset();
            closeWaitTimer.Start();
        }

        public void StartInactivityTimer()
        {
            // Not reset here, so it keeps the deadline from the last Reset, which may already be
            // past and then fires on the next pass.
            inactivityTimer.Start();
            TraceLogger.Instance.WriteVerbose("RUDP Timer: Inactivity Timer started!");
        }

        public void ResetInactivityTimer()
        {
            inactivityTimer.Interval = 
                _configParams.InactivityTimeout * 
                1000;
            inactivityTimer.Reset();
            TraceLogger.Instance.WriteVerbose("RUDP Timer: Reset Inactivity Timer: interval={0}", inactivityTimer.Interval);
        }

        private void InactivityTimerCallback(object state)
        {

            TraceLogger.Instance.WriteError("RUDP Error: Inactivity Timout");

            // Stopped before the connection is told, because OnTick has already set a new deadline
            // and the timer would otherwise fire again on later passes.
            inactivityTimer.Stop();
            _flowControl.Connection.InactivityTimout();
        }

        public void UpdateConfigParams(RUDPConfigParams configParams)
        {
            _configParams = configParams;
        }
    }
}
