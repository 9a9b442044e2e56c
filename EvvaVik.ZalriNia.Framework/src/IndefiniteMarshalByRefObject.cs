/*
 * Provides a remoting base object that sponsors its own lease. The lease timing comes from three
 * non-negative TimeSpans that are checked in the constructor. When the lease is first created, it
 * is configured and the object registers itself as the sponsor, renewing by renewOnCallTime each
 * time the lease manager asks. Dispose unregisters that sponsorship so that the lease can expire.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
namespace EvvaVik.ZalriNia.Framework {
	public abstract class IndefiniteMarshalByRefObject : MarshalByRefObject, ISponsor, IDisposable {
		readonly TimeSpan initialLeaseTime;
		readonly TimeSpan renewOnCallTime;
		readonly TimeSpan sponsorshipTimeout;
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="OK, Safe LifetimeServices.LeaseManagerPollTime.")]
		protected IndefiniteMarshalByRefObject() : this(LifetimeServices.LeaseManagerPollTime, LifetimeServices.LeaseManagerPollTime, LifetimeServices.LeaseManagerPollTime) { }
		/// <summary>
		/// A negative value throws, while zero is accepted for every argument.
		/// </summary>
		protected IndefiniteMarshalByRefObject(TimeSpan initialLeaseTime, TimeSpan renewOnCallTime, TimeSpan sponsorshipTimeout) {
			if( initialLeaseTime.Ticks < 0 ) {
				throw new ArgumentOutOfRangeException("initialLeaseTime", initialLeaseTime, Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
			}
			if( renewOnCallTime.Ticks < 0 ) {
				throw new ArgumentOutOfRangeException("renewOnCallTime", renewOnCallTime, Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
			}
			if( sponsorshipTimeout.Ticks < 0 ) {
				throw new ArgumentOutOfRangeException("sponsorshipTimeout", sponsorshipTimeout, Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
			}
			this.initialLeaseTime = initialLeaseTime;
			this.renewOnCallTime = renewOnCallTime;
			this.sponsorshipTimeout = sponsorshipTimeout;
		}
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
		public override object InitializeLifetimeService() {
			object lease = base.InitializeLifetimeService();
			// Lease settings can only be changed while the lease is still in its Initial state, so
			// a lease that is already active is returned without changes.
			if( lease is ILease && ( (ILease)lease ).CurrentState == LeaseState.Initial ) {
				// A zero initial lease time gives a lease that never expires, so no timings are
				// copied and no sponsor is registered.
				if( initialLeaseTime.Equals(TimeSpan.Zero) ) {
					( (ILease)lease ).InitialLeaseTime = TimeSpan.Zero;
					return lease;
				}
				( (ILease)lease ).InitialLeaseTime = initialLeaseTime;
				( (ILease)lease ).RenewOnCallTime = renewOnCallTime;
				( (ILease)lease ).SponsorshipTimeout = sponsorshipTimeout;
				( (ILease)lease ).Register(this, ( (ILease)lease ).SponsorshipTimeout);
				// At this point the object has been registered as its own sponsor, with the
				// configured sponsorship timeout.
				return lease;
			}
			return lease;
		}
		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
		TimeSpan ISponsor.Renewal(ILease lease) {
			// The call is forwarded to the protected virtual method so that subclasses can change
			// the renewal.
			return Renewal(lease);
		}
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
		protected virtual TimeSpan Renewal(ILease lease) {
			// Each renewal extends the lease by the same fixed time, so the object stays alive for
			// as long as it remains registered.
			return renewOnCallTime;
		}
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="OK, Safe ILease.Unregister(), GetLifetimeService().")]
		protected virtual void Dispose(bool disposing) {
			// A call from finalization does nothing.
			if( !disposing ) {
				return;
			}
			try {
				// The lease is null when no lifetime service exists for the object, and in that
				// case nothing is unregistered.
				ILease lease = GetLifetimeService() as ILease;
				if( lease != null ) {
					lease.Unregister(this);
				}
			}
			catch( System.Security.SecurityException ) {
			}
		}
	}
}
