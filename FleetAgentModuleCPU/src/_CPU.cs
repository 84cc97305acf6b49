/*
 * Holds CPU readings and the summary the CPU module reports. CPUload pairs a load with a timestamp
 * that round-trips through DMTF strings, the form used as registry value names. CPULoadData turns
 * the current load, hour average, two-hour average and reading count into pipe-separated text and
 * back.
 */
using System;
using System.Management;

public class CPUload
{
	public CPUload()
	{
		this.relevant = false;
	}

	public bool setTime(string dmtf)
	{
		bool result;
		// Strings shorter than 10 characters, or ones ManagementDateTimeConverter cannot parse,
		// return false and leave time unchanged.
		if (dmtf != null && dmtf.Length >= 10)
		{
			try
			{
				DateTime dateTime = ManagementDateTimeConverter.ToDateTime(dmtf);
				this.time = dateTime;
			}
			catch (Exception)
			{
				result = false;
				return result;
			}
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public string getTime()
	{
		// time holds a boxed DateTime, so it must have been set by setTime or directly before this
		// cast.
		return ManagementDateTimeConverter.ToDmtfDateTime((DateTime)this.time);
	}

	public ValueType time;

	public int load;

	public bool relevant;
}

public class CPULoadData
{
	public CPULoadData(string data)
	{
		this.fromString(data);
	}

	public CPULoadData()
	{
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			this.current,
			"|",
			this.hourAverage,
			"|",
			this.twoHourAverage,
			"|",
			this.numReadings
		});
	}

	private void fromString(string @string)
	{
		string[] array = @string.Split(new char[]
		{
			'|'
		});
		// Fewer than four fields leaves every value at 0, and any extra fields are ignored. Each
		// field is parsed with a default of 0.
		if (array.Length >= 4)
		{
			this.current = Module1.parseIntOrDefault(array[0], 0);
			this.hourAverage = Module1.parseIntOrDefault(array[1], 0);
			this.twoHourAverage = Module1.parseIntOrDefault(array[2], 0);
			this.numReadings = Module1.parseIntOrDefault(array[3], 0);
		}
	}

	public int current;

	public int hourAverage;

	public int twoHourAverage;

	public int numReadings;
}
