/*
 * Holds an exception's subsystem, message, stack, type and payload, with a timestamp list that
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace telvelio.system
{
	internal class ExceptionData
	{
		public long Id;
		public string Subsystem;
		public string Message;
		public string Stack;
		public string Type;
		public string Payload;
		public List<long> TimeStamps = new List<long> ();

		public ExceptionData()
		{
			
		}


	}
}
