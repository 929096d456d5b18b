/*
 * An ArgumentException subtype for invalid enum arguments, built with or without a message.
 */
using System;

namespace OpenNETCF.ComponentModel
{
	public class InvalidEnumArgumentException: ArgumentException
	{
		public InvalidEnumArgumentException()
		{			
		}

		public InvalidEnumArgumentException(string message):base(message)
		{			
		}
	}
}
