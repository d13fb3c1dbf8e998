/*
 * Sends messages to a log4net logger for type T and, for some calls, writes a row to the database
 * through DataAccess. FormatException renders an exception as indented, tag-style text. It
 * recurses into inner exceptions and hands the stack trace to FormatFrames, which calls
 * FormatFields and FormatMethodBody for each frame's method. Most steps sit in empty catch blocks,
 * so a part that fails is left out of the text or the row instead of reaching the caller.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using ADODB;
using log4net;

namespace com.lordevan.Rows {
	/// <summary>
	/// Writes through a log4net logger named after T. The two-argument Debug, Error, Fatal and Warn
	/// overloads also add a row to tblSYRADEXErrorLog; Info and the one-argument overloads only go
	/// to log4net.
	/// </summary>
	public class ErrorLog<T> {
		private ILog __ErrorLog;
		/// <summary>
		/// The setter discards any value, so __ErrorLog keeps whatever the constructor stored.
		/// </summary>
		private ILog _ErrorLog {
			get { return __ErrorLog; }
			set { }
		}


		/// <summary>
		/// A failure in GetLogger is swallowed and leaves __ErrorLog null; every Log method then
		/// throws from its first line, which is outside any try.
		/// </summary>
		public ErrorLog() {
			try {
				__ErrorLog = LogManager.GetLogger(typeof (T));
			} catch {
			} finally {
			}
		}

		~ErrorLog() {
			this._ErrorLog = null;
		}

		/// <summary>
		/// Takes in an exception object and returns it as a string in
		/// an easy to read format.
		/// </summary>
		/// <param name="exception">Exception</param>
		/// <returns>string</returns>
		public string FormatException(Exception exception) {
			return this.FormatException(exception, "");
		}

		/// <summary>
		/// Returns an empty string for a null exception. A null prefix counts as empty, and each
		/// nesting level adds four spaces: with prefix "" the inner exception is indented by four
		/// and this exception's frames by eight.
		/// </summary>
		public string FormatException(Exception exception, string prefix) {
			StringBuilder out_ret = new StringBuilder();
			string prefix_string = prefix ?? "";

			if( exception != null ) {
				// Passing true asks for file, line and column data, which is present only when
				// debug symbols are available.
				StackTrace trace = new StackTrace(exception, true);

				out_ret.Append(
					Environment.NewLine +
					prefix_string + "<Exception>" + Environment.NewLine +
					prefix_string + "    <Message>" + ( exception.Message ?? "NULL" ) + "</Message>" + Environment.NewLine +
					prefix_string + "    <Source>" + ( exception.Source ?? "NULL" ) + "</Source>" + Environment.NewLine +
					prefix_string + "    <StackTrace>" + exception.StackTrace + "</StackTrace>" + Environment.NewLine
				);

				if( exception.InnerException != null ) {
					out_ret.Append(prefix_string + "    <InnerException>" + Environment.NewLine);

					// If formatting the inner exception fails, the opening and closing
					// InnerException tags are still written, with nothing between them.
					try {
						out_ret.Append(this.FormatException(exception.InnerException, prefix_string + "    "));
					} catch {
					} finally {
					}

					out_ret.Append(prefix_string + "    </InnerException>" + Environment.NewLine);
				}

				// An exception that was created but never thrown has no frames, so the Frames
				// block is left out.
				if( trace.FrameCount > 0 ) {
					try {
						out_ret.Append(this.FormatFrames(trace, prefix_string + "        "));
					} catch {
					} finally {
					}
				}
				trace = null;


				out_ret.Append(prefix_string + "</Exception>" + Environment.NewLine);
			}

			return out_ret.ToString();
		}

		/// <summary>
		/// Walks the frames in order and writes each one's file, line and column. When a method is
		/// known, it also writes the method's assembly and class, parameters, class fields and
		/// body. A failure inside one frame drops the rest of that frame and moves on to the next;
		/// the finally block clears curr and method so each frame starts fresh.
		/// </summary>
		public string FormatFrames(StackTrace trace, string prefix) {
			StackFrame[] frames = trace.GetFrames();
			if( frames.Length == 0 ) {
				frames = null;
				return "";
			}
			StackFrame curr = null;
			MethodBase method = null;
			FieldInfo[] fields = null;
			StringBuilder out_ret = new StringBuilder();

			out_ret.Append(prefix + "<Frames>" + Environment.NewLine);
			for( int f = 0; f < frames.Length; f++ ) {
				try {
					curr = trace.GetFrame(f);
					if( curr != null ) {
						method = curr.GetMethod();
						out_ret.Append(
							prefix + "    <Frame>" + Environment.NewLine +
							prefix + "        <FileName>" + ( curr.GetFileName() ?? "NULL" ) + "</FileName>" + Environment.NewLine +
							prefix + "        <LineNumber>" + ( curr.GetFileLineNumber().ToString() ?? "NULL" ) + "</LineNumber>" + Environment.NewLine +
							prefix + "        <ColumnNumber>" + ( curr.GetFileColumnNumber().ToString() ?? "NULL" ) + "</ColumnNumber>" + Environment.NewLine
						);
						if( method != null ) {
							out_ret.Append(prefix + "        <Method>" + Environment.NewLine);

							// If reading the method fails partway, what was already appended stays
							// and the closing Method tag still follows.
							try {
								out_ret.Append(
									prefix + "            <Assembly>" + ( method.DeclaringType.Assembly.FullName ?? "NULL" ) + "</Assembly>" + Environment.NewLine +
									prefix + "            <ClassName>" + ( method.DeclaringType.FullName ?? "NULL" ) + "</ClassName>" + Environment.NewLine
								);
								if( method.GetParameters().Length > 0 ) {
									out_ret.Append(prefix + "            <Parameters>" + Environment.NewLine);
									foreach( ParameterInfo param in method.GetParameters() ) {
										out_ret.Append(
											prefix + "                <Parameter>" + Environment.NewLine +
											prefix + "                    <Name>" + param.Name + "</Name>" + Environment.NewLine +
											prefix + "                    <Type>" + param.ParameterType.ToString() + "</Type>" + Environment.NewLine +
											prefix + "                </Parameter>" + Environment.NewLine
										);
									}
									out_ret.Append(prefix + "            </Parameters>" + Environment.NewLine);
								}

								// Takes the instance and static fields, public and non-public, of
								// the class that declares the frame's method.
								fields = method.DeclaringType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
								out_ret.Append(this.FormatFields(fields, prefix + "            "));
								fields = null;
								out_ret.Append(this.FormatMethodBody(method.GetMethodBody(), prefix + "            "));
							} catch {
							} finally {
							}

							out_ret.Append(prefix + "        </Method>" + Environment.NewLine);
						}
						out_ret.Append(prefix + "    </Frame>" + Environment.NewLine);
					}
				} catch {
				} finally {
					curr = null;
					method = null;
				}
			}
			out_ret.Append(prefix + "</Frames>" + Environment.NewLine);

			return out_ret.ToString();
		}

		/// <summary>
		/// Returns an empty string for null or empty input.
		/// </summary>
		public string FormatFields(FieldInfo[] fields, string prefix) {
			StringBuilder out_ret = new StringBuilder();

			if( fields != null && fields.Length > 0 ) {
				out_ret.Append(prefix + "<Fields>" + Environment.NewLine);
				foreach( FieldInfo field in fields ) {
					out_ret.Append(prefix + "    <Field>" + Environment.NewLine);

					out_ret.Append(prefix + "        <FieldName>" + ( field.Name ?? "NULL" ) + "</FieldName>" + Environment.NewLine);
					try {

						// GetValue is called with no target object. Static fields therefore show
						// their value, while for instance fields the call throws and only the
						// field name is written.
						out_ret.Append(prefix + "        <FieldValue>" + ( field.GetValue(null) ?? "NULL" ).ToString() + "</FieldValue>" + Environment.NewLine);
					} catch {
					}

					out_ret.Append(prefix + "    </Field>" + Environment.NewLine);
				}
				out_ret.Append(prefix + "</Fields>" + Environment.NewLine);
			}

			return out_ret.ToString();
		}

		/// <summary>
		/// Returns an empty string when there is no body, as for an abstract method.
		/// </summary>
		public string FormatMethodBody(MethodBody methodBody, string prefix) {
			StringBuilder out_ret = new StringBuilder();
			if( methodBody != null ) {
				if( methodBody.LocalVariables != null && methodBody.LocalVariables.Count > 0 ) {
					LocalVariableInfo local = null;
					out_ret.Append(prefix + "<LocalVariables>" + Environment.NewLine);
					for( int l = 0; l < methodBody.LocalVariables.Count; l++ ) {
						try {
							local = methodBody.LocalVariables[l];
							// Writes only each local's type, in slot order; a local whose type
							// cannot be read is skipped.
							out_ret.Append(prefix + "    <Type>" + local.LocalType.FullName + "</Type>" + Environment.NewLine);
						} catch {
						} finally {
						}
					}
					out_ret.Append(prefix + "</LocalVariables>" + Environment.NewLine);
				}

				out_ret.Append(prefix + "<MaxStackSize>" + methodBody.MaxStackSize.ToString() + "</MaxStackSize>" + Environment.NewLine);
				try {

					// BitConverter writes each IL byte as two hex digits joined by dashes, so the
					// bytes 0x02 and 0x7B become "02-7B".
					out_ret.Append(prefix + "<ILCode>" + BitConverter.ToString(methodBody.GetILAsByteArray()) + "</ILCode>" + Environment.NewLine);
				} catch {
				}



			}

			return out_ret.ToString();
		}

		/// <summary>
		/// Builds one row from the message and, when an exception is given, from the exception's
		/// first stack frame, then saves it. Every failure, including a failed save, is swallowed,
		/// and the recordset is closed afterwards.
		/// </summary>
		private void _LogToDatabase(string message, Exception exception) {
			Recordset rs = null;
			string new_message = message ?? "";
			string err_source = "";
			string err_line = "";
			string err_mod = "";
			string err_proc = "";
			DataAccess dal = new DataAccess();

			if( exception != null ) {
				try {
					err_source = exception.Message;
					StackTrace trace = new StackTrace(exception, true);
					// Frame 0 is the frame where the exception was thrown. Without debug symbols
					// the file name is null, and ErrModule stays empty.
					err_line = trace.GetFrame(0).GetFileLineNumber().ToString();
					err_mod = trace.GetFrame(0).GetFileName();
					string[] pathParts = ( err_mod ?? "" ).Split('\\');
					// Keeps only the text after the last backslash, so "C:\src\ErrorLog.cs"
					// becomes "ErrorLog.cs".
					if( pathParts.Length > 0 ) err_mod = pathParts[pathParts.Length - 1]; else err_mod = "";
					err_proc = trace.GetFrame(0).GetMethod().Name;
				} catch {
				} finally {
				}
			}

			try {
				// The condition 1=2 matches no row, so the query returns an empty recordset that
				// still carries the table's columns for AddNew.
				rs = dal.DEPRECATED_FetchGenericRecordsetSP(
					"SELECT * FROM tblSYRADEXErrorLog WHERE 1=2",
					"",
					LockTypeEnum.adLockOptimistic, null);

				rs.AddNew(Type.Missing, Type.Missing);
				rs.Fields["Type"].Value = 4;
				rs.Fields["CreatedWhen"].Value = DateTime.Now;
				rs.Fields["CreatedBy"].Value = "ROWS";
				rs.Fields["ErrNum"].Value = -1;
				// ErrDesc and ErrSource are cut to at most 2000 characters, so a 2500-character
				// message keeps only its first 2000.
				rs.Fields["ErrDesc"].Value = new_message.Substring(0, (new_message.Length > 2000) ? 2000 : new_message.Length);
				rs.Fields["ErrSource"].Value = err_source.Substring(0, (err_source.Length > 2000) ? 2000 : err_source.Length);
				rs.Fields["Version"].Value = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				rs.Fields["ErrModule"].Value = err_mod;
				rs.Fields["ErrProc"].Value = err_proc;
				rs.Fields["ErrLine"].Value = err_line;
				dal.SaveRecordset(rs);
			} catch {
			} finally {
				if( rs != null ) rs.Close();
				rs = null;
			}
		}

		private void _LogToDatabase(string message) {
		}

		/// <summary>
		/// A null message still reaches log4net, but message.ToString() then throws inside the try,
		/// so no database row is written.
		/// </summary>
		public void LogDebug(object message, Exception exception) {
			this._ErrorLog.Debug(message, exception);
			try {
				this._LogToDatabase(message.ToString() ?? "", exception);
			} catch {
			}
		}

		public void LogDebug(object message) {
			this._ErrorLog.Debug(message);
		}

		public void LogError(object message, Exception exception) {
			this._ErrorLog.Error(message, exception);
			try {
				// Adds a second error entry holding the FormatException text; nothing extra is
				// logged when exception is null.
				if( exception != null ) this._ErrorLog.Error(this.FormatException(exception));
			} catch {

			}
			try {
				this._LogToDatabase(message.ToString() ?? "", exception);
			} catch {
			}
		}

		public void LogError(object message) {
			this._ErrorLog.Error(message);
		}

		public void LogFatal(object message, Exception exception) {
			this._ErrorLog.Fatal(message, exception);
			try {
				this._LogToDatabase(message.ToString() ?? "", exception);
			} catch {
			}
		}

		public void LogFatal(object message) {
			this._ErrorLog.Fatal(message);
		}

		/// <summary>
		/// Unlike the other two-argument overloads, this writes no database row.
		/// </summary>
		public void LogInfo(object message, Exception exception) {
			this._ErrorLog.Info(message, exception);
		}

		public void LogInfo(object message) {
			this._ErrorLog.Info(message);
		}

		public void LogWarn(object message, Exception exception) {
			this._ErrorLog.Warn(message, exception);
			try {
				this._LogToDatabase(message.ToString() ?? "", exception);
			} catch {
			}
		}

		public void LogWarn(object message) {
			this._ErrorLog.Warn(message);
		}

	}
}
