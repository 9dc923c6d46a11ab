/*
 * Publishes a ManagerEvent object over a named IPC remoting channel so other processes can report
 * schedule changes. StartListening subscribes the given dispatcher to that object's
 * OnScheduleChanged before marshaling it, and Dispose tears the channel and object down.
 */
using System;
using Elysium.K2.AutoRegister.Remoting;
using Elysium.K2.Util;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;

namespace Elysium.K2.AutoRegister
{
    class AutoRegisterApi : MarshalByRefObject ,IDisposable
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(AutoRegisterApi));
        private static readonly AutoRegisterApi instance = new AutoRegisterApi();
        public static AutoRegisterApi Instance { get { return instance; } }

        IpcServerChannel channel;
        ManagerEvent managerEvent;
        private AutoRegisterApi()
            : base()
        {

        }
        public void StartListening(Action<ManagerEvent.ManagerEventArg> dispatcher)
        {
            // A zero lease time gives remoting objects an infinite lease, so the marshaled event
            // object is not collected while clients are idle. This is set before marshaling.
            LifetimeServices.LeaseTime = TimeSpan.Zero;
            LifetimeServices.RenewOnCallTime = TimeSpan.Zero;
            channel = new IpcServerChannel("elysium.k2.autoregister");
            // Security is requested on the channel except on Mono, which is detected by the
            // Mono.Runtime type being present.
            ChannelServices.RegisterChannel(channel, Type.GetType("Mono.Runtime") == null);
            LOG.Log("listening ipc on {0}",channel.GetChannelUri());
            managerEvent = new ManagerEvent();
            managerEvent.OnScheduleChanged += dispatcher;
            RemotingServices.Marshal(managerEvent, "event", typeof(ManagerEvent));

        }

        #region IDisposable

        void IDisposable.Dispose()
        {
            // The null check makes repeated Dispose calls do nothing.
            if (channel != null)
            {
                channel.StopListening(null);
                ChannelServices.UnregisterChannel(channel);
                RemotingServices.Disconnect(managerEvent);
                channel = null;
            }
        }

        #endregion
    }
}
