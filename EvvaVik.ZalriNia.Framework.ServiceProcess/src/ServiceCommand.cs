/*
 * Represents one request sent to a service: a plain command type, a custom command number with
 * optional state, a session change, or a power event. When created with useResponse, it also
 * carries a queue through which the handler reports back. The handler posts replies through
 * Notify, or the internal NotifyStop and Abort, all of which go through AddToResponseQueue; the
 * sender reads them with WaitResponse. Executing replies may be posted repeatedly, but only the
 * first non-Executing reply is queued, and WaitResponse disposes the queue after reading it.
 * Without a queue, notifications are ignored and WaitResponse throws.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
using System;
using System.Diagnostics;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;
using EvvaVik.ZalriNia.Framework.Threading;

[Serializable]
[DebuggerDisplay("{DisplayValue}")]
public class ServiceCommand
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ServiceCommandType type;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly int customCommand;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly object customCommandState;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly SessionChangeDescription sessionChangeDescription;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly PowerBroadcastStatus powerBroadcastStatus;
	/// <summary>
	/// Null unless useResponse was true; UseResponse and every queue method test for null.
	/// </summary>
	private readonly EventQueue<ServiceCommandResponse> responseQueue;
	/// <summary>
	/// 0 until a non-Executing reply has been queued, then 1; it is changed only through
	/// Interlocked, so when Notify and Abort race, one final reply wins.
	/// </summary>
	private int ended;

	public ServiceCommand(ServiceCommandType type)
	: this(type, false)
	{
	}

	public ServiceCommand(ServiceCommandType type, bool useResponse)
	{
		// Rejects integers cast to the enum that name no member.
		if (!Enum.IsDefined(typeof(ServiceCommandType), type)) {
			throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_InvalidEnum, "type", type, typeof(ServiceCommandType).FullName), "type");
		}
		// These three types carry data, so they must come from the overloads that take a custom
		// command number, a SessionChangeDescription or a PowerBroadcastStatus.
		switch (type) {
			case ServiceCommandType.CustomCommandRequest:
			case ServiceCommandType.SessionChangeRequest:
			case ServiceCommandType.PowerEventRequest:
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_ServiceCommand_InvalidServiceCommandType, type));
		}
		this.type = type;
		if (useResponse) {
			this.responseQueue = new EventQueue<ServiceCommandResponse>();
		}
	}

	public ServiceCommand(int customCommand)
	: this(customCommand, null, false)
	{
	}

	public ServiceCommand(int customCommand, bool useResponse)
	: this(customCommand, null, useResponse)
	{
	}

	public ServiceCommand(int customCommand, object customCommandState)
	: this(customCommand, customCommandState, false)
	{
	}

	public ServiceCommand(int customCommand, object customCommandState, bool useResponse)
	{
		this.type = ServiceCommandType.CustomCommandRequest;
		this.customCommand = customCommand;
		this.customCommandState = customCommandState;
		if (useResponse) {
			this.responseQueue = new EventQueue<ServiceCommandResponse>();
		}
	}

	public ServiceCommand(SessionChangeDescription changeDescription)
	: this(changeDescription, false)
	{
	}

	public ServiceCommand(SessionChangeDescription changeDescription, bool useResponse)
	{
		this.type = ServiceCommandType.SessionChangeRequest;
		this.sessionChangeDescription = changeDescription;
		if (useResponse) {
			this.responseQueue = new EventQueue<ServiceCommandResponse>();
		}
	}

	public ServiceCommand(PowerBroadcastStatus powerStatus)
	: this(powerStatus, false)
	{
	}

	public ServiceCommand(PowerBroadcastStatus powerStatus, bool useResponse)
	{
		this.type = ServiceCommandType.PowerEventRequest;
		this.powerBroadcastStatus = powerStatus;
		if (useResponse) {
			this.responseQueue = new EventQueue<ServiceCommandResponse>();
		}
	}

	public ServiceCommandType ServiceCommandType
	{
		get
		{
			return this.type;
		}
	}

	public int CustomCommand
	{
		get
		{
			return this.customCommand;
		}
	}

	public object CustomCommandState
	{
		get
		{
			return this.customCommandState;
		}
	}

	public SessionChangeDescription SessionChangeDescription
	{
		get
		{
			return this.sessionChangeDescription;
		}
	}

	public PowerBroadcastStatus PowerBroadcastStatus
	{
		get
		{
			return this.powerBroadcastStatus;
		}
	}

	public bool UseResponse
	{
		get
		{
			return this.responseQueue != null;
		}
	}

	private string DisplayValue
	{
		get
		{
			switch (this.type) {
				case ServiceCommandType.CustomCommandRequest:
					return string.Format(CultureInfo.CurrentCulture, "{0} CustomCommand={1}", this.type, this.customCommand);
				case ServiceCommandType.SessionChangeRequest:
					return string.Format(CultureInfo.CurrentCulture, "{0} SessionChangeDescription={1}", this.type, this.sessionChangeDescription);
				case ServiceCommandType.PowerEventRequest:
					return string.Format(CultureInfo.CurrentCulture, "{0} PowerBroadcastStatus={1}", this.type, this.powerBroadcastStatus);
				default:
					return this.type.ToString();
			}
		}
	}

	public override string ToString()
	{
		return this.DisplayValue;
	}

	/// <summary>
	/// Returns false when Get reports anything other than Completed within the timeout, for example
	/// on timeout. Callers loop while they receive Executing replies: Executing(5000), then
	/// Completed, takes two calls.
	/// </summary>
	public bool WaitResponse(int millisecondsTimeout, out ServiceCommandResponse response)
	{
		if (this.responseQueue == null) {
			throw new InvalidOperationException(Resources.InvalidOperation_ServiceCommand_DoNotUseResponse);
		}
		try {
			if (this.responseQueue.Get(millisecondsTimeout, out response) != EventQueueResult.Completed) {
				return false;
			}
		} catch (ObjectDisposedException e) {
			throw new InvalidOperationException(Resources.InvalidOperation_ServiceCommand_AlreadyReturnResponse, e);
		}
		// Only a final reply closes the queue, so any later WaitResponse or Notify fails with
		// InvalidOperationException.
		if (response.ServiceCommandResponseType != ServiceCommandResponseType.Executing) {
			this.responseQueue.Dispose();
		}
		return true;
	}

	public void Notify(ServiceCommandResponse response)
	{
		if (response == null) {
			throw new ArgumentNullException("response");
		}
		// Stop and shutdown requests accept only progress replies from outside; their final reply
		// comes from NotifyStop or Abort.
		if (this.type == ServiceCommandType.StopRequest || this.type == ServiceCommandType.ShutdownRequest) {
			if (response.ServiceCommandResponseType != ServiceCommandResponseType.Executing) {
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_ServiceCommand_InvalidStopOrShutdownRequestResponse, response.ServiceCommandResponseType), "response");
			}
		}
		// A power-event result only makes sense as the answer to a PowerEventRequest.
		if (this.type != ServiceCommandType.PowerEventRequest && response.ServiceCommandResponseType == ServiceCommandResponseType.CompletedWithPowerEventResult) {
			throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.Argument_ServiceCommand_CannotUsePowerEventResult, response.ServiceCommandResponseType), "response");
		}
		this.AddToResponseQueue(response);
	}

	internal void NotifyStop()
	{
		this.AddToResponseQueue(ServiceCommandResponse.Completed);
	}

	/// <summary>
	/// Skips the exception a disposed queue causes.
	/// </summary>
	internal void Abort()
	{
		try {
			this.AddToResponseQueue(ServiceCommandResponse.Aborted);
		} catch (InvalidOperationException) {
		}
	}

	private void AddToResponseQueue(ServiceCommandResponse response)
	{
		if (this.responseQueue == null) {
			return;
		}
		// CompareExchange returns the old flag, so a result of 1 means a final reply was already
		// queued and this one is dropped silently.
		if (response.ServiceCommandResponseType != ServiceCommandResponseType.Executing) {
			if (Interlocked.CompareExchange(ref this.ended, 1, 0) == 1) {
				return;
			}
		}
		try {
			this.responseQueue.Add(response);
		} catch (ObjectDisposedException e) {
			// Add on a disposed queue means the final reply has already been taken by
			// WaitResponse.
			throw new InvalidOperationException(Resources.InvalidOperation_ServiceCommand_AlreadySetResponse, e);
		}
	}
}
}
