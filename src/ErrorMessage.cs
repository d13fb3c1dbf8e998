/*
 * Holds an error message with an optional inner error; ToString prints the chain innermost first,
 * one message per line.
 */
using System;

namespace com.lordevan.Rows {
	public class ErrorMessage {
		public string Message;
		public string Source;
		public string StackTrace;
		public ErrorMessage InnerError;

		/// <summary>
		/// No constructor sets Source or StackTrace; they stay null.
		/// </summary>
		public ErrorMessage(string Error, ErrorMessage innerError) {
			this.InnerError = innerError;
			this.Message = Error;

		}

		public ErrorMessage(string Error) {
			this.Message = Error;
		}

		public ErrorMessage() {
			this.Message = null;
		}

		public override string ToString() {
			string ret = "";

			if( this.InnerError != null ) {
				ret += this.InnerError.ToString();
			}
			ret += this.Message + Environment.NewLine;

			return ret;
		}

	}
}
