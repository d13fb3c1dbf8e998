/*
 * Declares the application's exception types. Each one is a plain Exception subclass marked
 * Serializable, with the same three constructors: one with no arguments, one with a message, and
 * one with a message and an inner exception. None adds fields or behaviour, so callers tell them
 * apart only by type.
 */
using System;

namespace com.lordevan.Rows
{
	/// <summary>
	/// Summary description for AuthenticationFailedException.
	/// </summary>
	[Serializable]
	public class AuthenticationFailedException : Exception {        
        /// <summary>
        /// Keeps exception as InnerException, which ErrorLog.FormatException then prints nested
        /// inside the outer exception.
        /// </summary>
        public AuthenticationFailedException(string message, Exception exception) : base( message, exception ) {
        }

        /// <summary>
        /// InnerException stays null, so FormatException writes no InnerException block for this
        /// exception.
        /// </summary>
        public AuthenticationFailedException(string message) : base( message ) {
        }

        /// <summary>
        /// With no message given, the base constructor supplies a default Message naming the
        /// exception type.
        /// </summary>
        public AuthenticationFailedException() 
            : base() {
        }        
    }

    /// <summary>
    /// Generic Compendium Processor exception
    /// </summary>
    [Serializable]
    public class SyradexException : Exception {
        /// <summary>
        /// Passes message and inner exception straight to Exception; nothing else is stored.
        /// </summary>
        public SyradexException(string message, Exception exception) : base( message, exception ) {
        }

        public SyradexException(string message) : base( message ) {
        }

        public SyradexException() 
            : base() {
        }
    }

    /// <summary>
    /// A failure of the middle tier (cxtbll) or of what it returned.
    /// </summary>
    [Serializable]
    public class CxtException : Exception {
        /// <summary>
        /// A null exception argument simply leaves InnerException null.
        /// </summary>
        public CxtException(string message, Exception exception) : base( message, exception ) {
        }

        public CxtException(string message) : base( message ) {
        }

        public CxtException() 
            : base() {
        }
    }

    /// <summary>
    /// Summary description for DatabaseFormatException.
    /// </summary>
    [Serializable]
    public class DatabaseFormatException : Exception {
        /// <summary>
        /// Both arguments go unchanged to the base constructor.
        /// </summary>
        public DatabaseFormatException(string message, Exception exception) : base( message, exception ) {
        }

        public DatabaseFormatException(string message) : base( message ) {
        }

        public DatabaseFormatException() 
            : base() {
        }
    }

    /// <summary>
    /// Summary description for InvalidPermissionException.
    /// </summary>
    [Serializable]
    public class InvalidPermissionException : Exception {        
        public InvalidPermissionException(string message, Exception exception) : base( message, exception ) {
        }

        /// <summary>
        /// HolidayCollection's DateTime indexer throws this type, with a message and no inner
        /// exception, when the requested date is not in the collection.
        /// </summary>
        public InvalidPermissionException(string message) : base( message ) {
        }

        public InvalidPermissionException() 
            : base() {
        }
    }

    /// <summary>
    /// Summary description for InvalidSessionException.
    /// </summary>
    [Serializable]
    public class InvalidSessionException : Exception {
        /// <summary>
        /// Inner exception is kept for logging through ErrorLog, which formats the whole chain.
        /// </summary>
        public InvalidSessionException(string message, Exception exception) : base( message, exception ) {
        }

        public InvalidSessionException(string message) : base( message ) {
        }

        public InvalidSessionException() 
            : base() {
        }
    }


    /// <summary>
    /// Summary description for NotAuthenticatedException.
    /// </summary>
    [Serializable]
    public class NotAuthenticatedException : Exception {
        /// <summary>
        /// Message and inner exception pass unchanged to Exception.
        /// </summary>
        public NotAuthenticatedException(string message, Exception exception) : base( message, exception ) {
        }

        public NotAuthenticatedException(string message) : base( message ) {
        }

        public NotAuthenticatedException() 
            : base() {
        }
    }

    /// <summary>
    /// Summary description for OrderTypeException.
    /// </summary>
    [Serializable]
    public class OrderTypeException : Exception {
        /// <summary>
        /// Both arguments go unchanged to the base constructor.
        /// </summary>
        public OrderTypeException(string message, Exception exception) : base( message, exception ) {
        }

        public OrderTypeException(string message) : base( message ) {
        }

        public OrderTypeException() 
            : base() {
        }
    }

    /// <summary>
    /// Summary description for UnvalidatedInputException.
    /// </summary>
    [Serializable]
    public class UnvalidatedInputException : Exception {        
        /// <summary>
        /// Message and inner exception pass unchanged to Exception.
        /// </summary>
        public UnvalidatedInputException(string message, Exception exception) : base( message, exception ) {
        }

        public UnvalidatedInputException(string message) : base( message ) {
        }

        public UnvalidatedInputException() 
            : base() {
        }
    }

}
