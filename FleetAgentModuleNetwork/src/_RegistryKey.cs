/*
 * Plain holder for a key name and a last-write value; the constructor sets neither field.
 */
using System;

public class _RegistryKey
{
	public string name;
	public ValueType lastWrite;

	public _RegistryKey()
	{
	


	}
}
