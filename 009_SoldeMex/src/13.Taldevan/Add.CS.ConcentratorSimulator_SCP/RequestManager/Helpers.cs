/*
 * Blocking helpers that turn the event-driven association and channel APIs into synchronous calls.
 * Each subscribes to the relevant events, starts the operation, waits with no timeout until an
 * event fires or stopEvent is set, then unsubscribes. OpenAssociation reports whether the
 * association opened, CloseAssociation waits for any outcome of a release, and Send returns the
 * response APDU or null with an error message.
 */
using System;
using SelraNix;

using System.Threading;
using Add.BlockTransferCore;
using Add.Security.Dlms.ClientApplicationLayer;

namespace SoldeMex.RequestManager
{
	public static class Helpers
	{
		public static bool OpenAssociation(ISecurityContext context, IDataTransferChannel<int> channel, ILogger logger, WaitHandle stopEvent)
		{
			AutoResetEvent aaOpenedEvt = new AutoResetEvent(false);
			AutoResetEvent aaErrorEvt = new AutoResetEvent(false);

			// The association starts in the Idle state; rejection, release and error all signal
			// the same failure event.
			using ( ApplicationAssociation<int> aa = new ApplicationAssociation<int>(0, context, logger, channel, AssociationState.Idle) )
			{
				Action<AssociationOpenedArgs<int>> aaOpened = args => aaOpenedEvt.Set();
				Action<AssociationRejectedArgs<int>> aaRejected = args => aaErrorEvt.Set();
				Action<AssociationRelisedArgs<int>> aaReleased = args => aaErrorEvt.Set();
				Action<ErrorArgs<int>> aaError = args => aaErrorEvt.Set();

				aa.AssociationOpened += aaOpened;
				aa.AssociationRejected += aaRejected;
				aa.AssociationReleased += aaReleased;
				aa.Error += aaError;

				try
				{
					aa.OpenAssociation();
				}
				catch ( ApplicationAssociationException ex )
				{
					logger.WriteException(ex, "OpenAssociation exception");
					// A failure to start the open is logged and reported as false without waiting.
					return false;
				}

				// Indices are opened 0, failure 1, stop 2, and only 0 counts as success; when
				// several are set WaitAny returns the lowest index, so an opened signal beats a
				// simultaneous stop.
				int ret = WaitHandle.WaitAny(new WaitHandle[] { aaOpenedEvt, aaErrorEvt, stopEvent });

				aa.AssociationOpened -= aaOpened;
				aa.AssociationRejected -= aaRejected;
				aa.AssociationReleased -= aaReleased;
				aa.Error -= aaError;

				return ret == 0;
			}
		}

		public static void CloseAssociation(ISecurityContext context, IDataTransferChannel<int> channel, ILogger logger, WaitHandle stopEvent)
		{
			AutoResetEvent evt = new AutoResetEvent(false);

			// Built in the Open state for the release; any event, even an opened one, ends the
			// wait and no result is returned.
			using ( ApplicationAssociation<int> aa = new ApplicationAssociation<int>(0, context, logger, channel, AssociationState.Open) )
			{
				Action<AssociationOpenedArgs<int>> aaOpened = args => evt.Set();
				Action<AssociationRejectedArgs<int>> aaRejected = args => evt.Set();
				Action<AssociationRelisedArgs<int>> aaReleased = args => evt.Set();
				Action<ErrorArgs<int>> aaError = args => evt.Set();

				aa.AssociationOpened += aaOpened;
				aa.AssociationRejected += aaRejected;
				aa.AssociationReleased += aaReleased;
				aa.Error += aaError;

				try
				{
					aa.ReleaseAssociation();
				}
				catch ( ApplicationAssociationException ex )
				{
					logger.WriteException(ex, "ReleaseAssociation exception");
					return;
				}

				// Returns the same way whether the release finished or stopEvent fired.
				WaitHandle.WaitAny(new WaitHandle[] { evt, stopEvent });

				aa.AssociationOpened -= aaOpened;
				aa.AssociationRejected -= aaRejected;
				aa.AssociationReleased -= aaReleased;
				aa.Error -= aaError;
			}
		}

		public static CosemApdu Send(IDataTransferChannel<int> channel, CosemApdu apdu, object tag, out string errorMessage, ILogger logger, WaitHandle stopEvent)
		{
			CosemApdu response = null;
			string errorText = null;
			AutoResetEvent evt = new AutoResetEvent(false);

			Action<ResponseArgs<int>> onResponse = args =>
			{
				response = args.Response;
				errorText = null;
				evt.Set();
			};
			Action<ErrorArgs<int>> onError = args =>
			{
				response = null;
				errorText = args.Message;
				evt.Set();
			};

			// Handlers are attached before SendRequest so a reply raised during the call is not
			// missed; the AutoResetEvent stays set until the wait below.
			channel.Response += onResponse;
			channel.Error += onError;

			try
			{
				channel.SendRequest(apdu, tag);
			}
			catch ( BlockTransferException ex )
			{
				channel.Response -= onResponse;
				channel.Error -= onError;
				// Both send-time exception types unsubscribe and return null with the exception
				// message.
				errorMessage = ex.Message;
				return null;
			}
			catch ( DataTransferChannelException ex )
			{
				channel.Response -= onResponse;
				channel.Error -= onError;
				errorMessage = ex.Message;
				return null;
			}

			int ret = WaitHandle.WaitAny(new WaitHandle[] { evt, stopEvent });

			channel.Response -= onResponse;
			channel.Error -= onError;

			// Index 1 means stopEvent fired first, giving null with the message 'stopped'.
			if ( ret > 0 )
			{
				errorMessage = "stopped";
				return null;
			}

			// After a response errorMessage is null; after a channel Error the response is null
			// and errorMessage holds its text, the last event before the wake-up winning.
			errorMessage = errorText;
			return response;
		}
	}
}
