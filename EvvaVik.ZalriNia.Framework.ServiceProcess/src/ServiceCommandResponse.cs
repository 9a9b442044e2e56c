/*
 * Describes the handler's reply to a ServiceCommand: a final Completed, Unknown or Aborted state,
 * a power-event result, or an Executing progress report that asks for extra time. Instances are
 * immutable, and equality compares type, power result and extra time. As a result, a newly built
 * reply equal to a shared instance compares equal with ==.
 */
namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
using System;
using System.Diagnostics;
using System.Globalization;

[Serializable]
[DebuggerDisplay("{DisplayValue}")]
public class ServiceCommandResponse
{
	public static readonly ServiceCommandResponse Completed = new ServiceCommandResponse(ServiceCommandResponseType.Completed);
	public static readonly ServiceCommandResponse Unknown = new ServiceCommandResponse(ServiceCommandResponseType.Unknown);
	internal static readonly ServiceCommandResponse Aborted = new ServiceCommandResponse(ServiceCommandResponseType.Aborted);

	private readonly ServiceCommandResponseType type;
	private readonly bool powerEventResult;
	private readonly int additionalTime;

	/// <summary>
	/// Final reply for a power event; ServiceCommand.Notify refuses it for other command types.
	/// </summary>
	public ServiceCommandResponse(bool powerEventResult)
	: this(ServiceCommandResponseType.CompletedWithPowerEventResult)
	{
		this.powerEventResult = powerEventResult;
	}

	/// <summary>
	/// Progress reply; milliseconds is stored as-is in AdditionalTime.
	/// </summary>
	public ServiceCommandResponse(int milliseconds)
	: this(ServiceCommandResponseType.Executing)
	{
		this.additionalTime = milliseconds;
	}

	private ServiceCommandResponse(ServiceCommandResponseType type)
	{
		this.type = type;
	}

	public ServiceCommandResponseType ServiceCommandResponseType
	{
		get
		{
			return this.type;
		}
	}

	public bool PowerEventResult
	{
		get
		{
			return this.powerEventResult;
		}
	}

	public int AdditionalTime
	{
		get
		{
			return this.additionalTime;
		}
	}

	private string DisplayValue
	{
		get
		{
			switch (this.type) {
				case ServiceCommandResponseType.CompletedWithPowerEventResult:
					return string.Format(CultureInfo.CurrentCulture, "{0} CompletedWithPowerEventResult={1}", this.type, this.powerEventResult);
				case ServiceCommandResponseType.Executing:
					return string.Format(CultureInfo.CurrentCulture, "{0} AdditionalTime={1}", this.type, this.additionalTime);
				default:
					return this.type.ToString();
			}
		}
	}

	public static bool operator ==(ServiceCommandResponse o1, ServiceCommandResponse o2)
	{
		// Null-safe: two nulls are equal and a single null is not.
		if (!ReferenceEquals(o1, null)) {
			return o1.Equals(o2);
		}
		return ReferenceEquals(o2, null);
	}

	public static bool operator !=(ServiceCommandResponse o1, ServiceCommandResponse o2)
	{
		return !(o1 == o2);
	}

	public override bool Equals(object obj)
	{
		ServiceCommandResponse other = obj as ServiceCommandResponse;
		// other != null runs the overloaded operator; with a null left side it only compares
		// references, so Equals does not recurse endlessly.
		return other != null
			&& this.type == other.type 
			&& this.powerEventResult == other.powerEventResult 
			&& this.additionalTime == other.additionalTime
			;
	}

	public override int GetHashCode()
	{
		// Uses the same three fields as Equals, so equal replies hash alike: two Executing replies
		// of 3000 ms give the same value, and a true power result toggles bit 0x1000.
		return (int) this.type ^ (this.powerEventResult ? 0x1000 : 0) ^ this.additionalTime;
	}

	public override string ToString()
	{
		return this.DisplayValue;
	}
}
}
