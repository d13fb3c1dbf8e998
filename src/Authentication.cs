using System;
using System.Data;
using System.Globalization;
using ADODB;

namespace com.lordevan.Rows
{
/// <summary>
/// There are several different methods that should be able to be called to authenticate
/// a user.  Most of the time, we expect them to already be logged in, but in the case of
/// a WCF call they must first log in to receive the initial token before using other methods
/// </summary>
public class Authentication
{
    #region [ vars ]

    private ErrorLog<Authentication> _ErrorLog = new ErrorLog<Authentication>();
    private Utilities util = new Utilities();
    private DataAccess ds = new DataAccess();

    // Authentication Token: This is used to authenticate a user for the entire session.
    private SafeString _AuthenticationToken;
    private SafeString _HashedPassword;
    private string _ServerToken;
    private SafeString _UserName;

    #endregion

    #region [ accessors ]

    public string AuthenticationToken
    {
        get { return _AuthenticationToken.ToString(); }
    }

    public SafeString SafeAuthenticationToken
    {
        get { return _AuthenticationToken; }
    }

    public string HashedPassword
    {
        get { return _HashedPassword.ToString(); }
    }

    /// <summary>
    /// Created on first read as 25 random alphanumeric characters and then kept for this instance.
    /// Authenticate replaces it with the session's stored token.
    /// </summary>
    public string ServerToken
    {
        get
        {
            if (_ServerToken == null)
            {
                _ServerToken = GenerateServerToken();
            }

            return _ServerToken ?? "";
        }
    }

    public string UserName
    {
        get { return _UserName.ToString(); }
    }

    public SafeString SafeUserName
    {
        get { return _UserName; }
    }

    #endregion

    #region [ methods ]

    public Authentication()
    {
        _UserName = new SafeString();
        _AuthenticationToken = new SafeString();
        _HashedPassword = new SafeString();
    }

    private string GenerateServerToken()
    {
        return new UnitTesting().GenerateRandomAlphanumericString(25);
    }

    /// <summary>
    /// The first matching session row supplies the hash, the tokens and the user name for this
    /// instance. No match, including no rows at all, throws InvalidSessionException, so the method
    /// never returns false.
    /// </summary>
    public bool Authenticate(string userName, string password)
    {
        DataTable authDT = new DataTable();
        SafeString su = new SafeString();
        SafeString sp = new SafeString();
        sp.EncodeNoChanges(password);
        su.EncodeUsername(userName);

        authDT = ds.FetchSessionDataTable(su, sp);
        authDT.Locale = CultureInfo.InvariantCulture;
        string hashedPassword = "";

        string authenticationToken = "";
        string serverToken = "";

        bool matched = false;
        foreach (DataRow row in authDT.Rows)
        {
            // The password is checked against the session's password hash; the session's own
            // authentication token, which is no password and no hash, is accepted in its place.
            matched = Crypto.CompareToScryptHash(password, row["HashedPassword"].ToString());
            if (!matched)
            {
                matched = password.Equals(row["AuthenticationToken"].ToString());
            }
            // A stored hash may also be the lowercase hex SHA1 of the password.
            if (!matched && Crypto.Sha1Hash(password).Equals(row["HashedPassword"].ToString()))
            {
                matched = true;
            }
            if (matched)
            {
                hashedPassword = row["HashedPassword"].ToString();
                authenticationToken = row["AuthenticationToken"].ToString();
                serverToken = row["ServerToken"].ToString();
                break;
            }
        }

        if (matched)
        {
            _HashedPassword = new SafeString();
            _AuthenticationToken = new SafeString();

            _HashedPassword.EncodeNoChanges(hashedPassword);
            _ServerToken = serverToken;
            _AuthenticationToken.EncodeNoChanges(authenticationToken);
            // UserName becomes the username as encoded by EncodeUsername, not the raw argument.
            _UserName = su;

            return true;
        }
        else
        {
            throw new InvalidSessionException();
        }
    }

    public string RequestServerTokenXTracking(string userName)
    {
        // Same as a login that is not hosted.
        return RequestServerTokenXTracking(userName, false);
    }

    public static string ScryptHash(string pw)
    {
        return Crypto.ScryptHash(pw);
    }

    /// <summary>
    /// This method will authenticate a user based on the user name and the
    /// hashed password.  It will then generate a server token that can be
    /// used for subsequent actions.
    /// </summary>
    public string RequestServerTokenXTracking(string userName, bool isHostedLogin)
    {
        DataTable userDT = new DataTable();
        SafeString su;
        SafeString sp = new SafeString();

        string authenticationToken = "";

        su = ds.GetSafeUserName(userName);
        userDT = ds.FetchGenericDataTableSP("spGetXTrackingBingUser", "@UserID='" + su.ToString() + "'", (int)LockTypeEnum.adLockReadOnly);
        userDT.Locale = CultureInfo.InvariantCulture;

        try
        {
            ds.VerifySingleResult(userDT);
        }
        catch (AuthenticationFailedException ex)
        {
            throw new AuthenticationFailedException("UserName='" + su.ToString() + "', " + ex.ToString());
        }
        catch (DatabaseFormatException ex)
        {
            throw new DatabaseFormatException("UserName='" + su.ToString() + "', " + ex.ToString());
        }

        // Make sure you can decode the data from the encoded form
        if (!userDT.Columns.Contains("Password"))
        {
            // A missing Password column returns this marker text instead of a token, so callers
            // have to tell the two apart.
            return "[no hashed pw]";
        }

        string password = userDT.Rows[0]["Password"].ToString();

        // A hosted login, or a user without a password, signs in with the server token it is handed
        if (isHostedLogin || String.IsNullOrEmpty(password))
        {
            // Reading ServerToken here creates it if needed. The same token is then hashed, stored
            // with the session and returned.
            password = ServerToken;
        }

        try
        {
            sp.EncodeNoChanges(Crypto.ScryptHash(password));
        }
        catch (UnvalidatedInputException x)
        {
            throw new CxtException("Unable to encode Password", x);
        }


        if (util.IsStringEmpty(userName) || util.IsStringEmpty(sp.ToString()) || util.IsStringEmpty(ServerToken))
        {
            throw new CxtException("Unable to read in required user information");
        }

        // The session keeps the hash of the password; its authentication token is a new token of its own
        authenticationToken = Crypto.createToken();

        try
        {
            // Sessions created here always carry CustID -1.
            ds.DEPRECATED_FetchGenericRecordsetSP("spCreateInetSession", "@UserID='"
                + su.ToString()
                + "', @CustID=-1" + ", @HashedPassword='" + sp.ToString()
                + "', @ServerToken='" + ServerToken + "'"
                + ", @AuthenticationToken='" + authenticationToken + "'");
        }
        catch (Exception e) // Fail gracefully?
        {
            _ErrorLog.LogError(
                "Unable to create a new session: " + Environment.NewLine +
                "UserID='" + su.ToString() + "'", e);
            throw e;
        }

        // Only the hash is kept on the instance. The new authentication token is not, so
        // AuthenticationToken still reads its earlier value.
        _HashedPassword = sp;

        return ServerToken;
    }

    /// <summary>
    /// This method will authenticate a user based on the user name and the
    /// hashed password.  It will then generate a server token that can be
    /// used for subsequent actions
    /// </summary>
    public string RequestServerToken(string userName)
    {
        DataTable userDT = new DataTable();
        SafeString su;
        SafeString sp = new SafeString();
        SafeString sc = new SafeString();

        su = ds.GetSafeUserName(userName);
        userDT = ds.GetInternetUsers(su.ToString());
        userDT.Locale = CultureInfo.InvariantCulture;

        try
        {
            ds.VerifySingleResult(userDT);
        }
        catch (AuthenticationFailedException ex)
        {
            throw new AuthenticationFailedException("UserName='" + su.ToString() + "', " + ex.ToString());
        }
        catch (DatabaseFormatException ex)
        {
            throw new DatabaseFormatException("UserName='" + su.ToString() + "', " + ex.ToString());
        }

        // Make sure you can decode the data from the encoded form
        if (!userDT.Columns.Contains("HashedPassword"))
        {
            return "[no hashed pw]";
        }

        string hashedPassword = userDT.Rows[0]["HashedPassword"].ToString();
        if (string.IsNullOrEmpty(hashedPassword))
        {
            throw new CxtException("Unable to encode HashedPassword", new Exception());
        }

        if (!userDT.Columns.Contains("CustID"))
        {
            throw new DatabaseFormatException("Expected field 'CustID' was not returned by query");
        }

        string CustID = userDT.Rows[0]["CustID"].ToString();

        try
        {
            sc.EncodeCustomerId(CustID);
        }
        catch (UnvalidatedInputException x)
        {
            throw new CxtException("Unable to encode CustID", x);
        }

        try
        {
            sp.EncodeHashedPassword(hashedPassword);
        }
        catch (UnvalidatedInputException x)
        {
            throw new CxtException("Unable to encode HashedPassword", x);
        }

        try
        {
            ds.DEPRECATED_FetchGenericRecordsetSP("spCreateInetSession", "@UserID='"
                + su.ToString()
                + "', @CustID='" + sc.ToString()
                + "', @HashedPassword='" + hashedPassword
                + "', @ServerToken='" + ServerToken + "'"
                + ", @AuthenticationToken='" + Crypto.createToken() + "'");
        }
        catch (Exception e) // Fail gracefully?
        {
            _ErrorLog.LogError(
                "Unable to create a new session: " + Environment.NewLine +
                "UserID='" + su.ToString() + "', " + Environment.NewLine +
                "CustID='" + sc.ToString() + "'", e);
            throw e;
        }

        _HashedPassword = sp;

        return ServerToken;
    }

    #endregion
}
}
