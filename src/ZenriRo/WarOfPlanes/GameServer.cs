/*
 * Wraps Parse user accounts behind callback-style methods: sign-up with chosen or random
 * credentials, log-in, checking for a cached session, nickname and RP updates, and reloading the
 * current user. Each remote call starts a Parse task and continues with CheckSuccess. CheckSuccess
 * logs the outcome and calls either onSuccess or onError. The error passed to onError is the
 * file's own ErrorCode, translated from any ParseException found in a faulted task. Init must run
 * first so the Parse client is set up. The update and load methods act on ParseUser.CurrentUser,
 * so a user must already be signed up or logged in.
 */
using System;
using Parse;
using UnityEngine;
using System.Threading.Tasks;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Holds no fields; all user state lives in ParseUser.CurrentUser, so every instance works on
    /// the same user.
    /// </summary>
    public class GameServer
    {
        /// <summary>
        /// Mirrors Parse's error codes by name, plus TaskCancelled and UserNotLogged, which
        /// ConvertToErrorCode never returns. TaskCancelled comes from CheckSuccess, and
        /// UserNotLogged from LoginSavedUser and LoadUserData.
        /// </summary>
        public enum ErrorCode
        {
            OtherCause,
            InternalServerError,
            ConnectionFailed,
            ObjectNotFound,
            InvalidQuery,
            InvalidClassName,
            MissingObjectId,
            InvalidKeyName,
            InvalidPointer,
            InvalidJSON,
            CommandUnavailable,
            NotInitialized,
            IncorrectType,
            InvalidChannelName,
            PushMisconfigured,
            ObjectTooLarge,
            OperationForbidden,
            CacheMiss,
            InvalidNestedKey,
            InvalidFileName,
            InvalidACL,
            Timeout,
            InvalidEmailAddress,
            DuplicateValue,
            InvalidRoleName,
            ExceededQuota,
            ScriptFailed,
            UsernameMissing,
            PasswordMissing,
            UsernameTaken,
            EmailTaken,
            EmailMissing,
            EmailNotFound,
            SessionMissing,
            MustCreateUserThroughSignup,
            AccountAlreadyLinked,
            LinkedIdMissing,
            InvalidLinkedSession,
            UnsupportedService,
            TaskCancelled,
            UserNotLogged,
        }

        /// <summary>
        /// Maps each Parse code to the member with the same name, starting from OtherCause so that
        /// any Parse code without a case here ends up as OtherCause. Example:
        /// ParseException.ErrorCode.EmailTaken gives ErrorCode.EmailTaken.
        /// </summary>
        public static ErrorCode ConvertToErrorCode(ParseException.ErrorCode parseError)
        {
            var result = ErrorCode.OtherCause;

            switch (parseError)
            {
                case ParseException.ErrorCode.ConnectionFailed:
                    result = ErrorCode.ConnectionFailed;
                    break;
                case ParseException.ErrorCode.ObjectNotFound:
                    result = ErrorCode.ObjectNotFound;
                    break;
                case ParseException.ErrorCode.InvalidQuery:
                    result = ErrorCode.InvalidQuery;
                    break;
                case ParseException.ErrorCode.InvalidClassName:
                    result = ErrorCode.InvalidClassName;
                    break;
                case ParseException.ErrorCode.MissingObjectId:
                    result = ErrorCode.MissingObjectId;
                    break;
                case ParseException.ErrorCode.InvalidKeyName:
                    result = ErrorCode.InvalidKeyName;
                    break;
                case ParseException.ErrorCode.InvalidPointer:
                    result = ErrorCode.InvalidPointer;
                    break;
                case ParseException.ErrorCode.InvalidJSON:
                    result = ErrorCode.InvalidJSON;
                    break;
                case ParseException.ErrorCode.CommandUnavailable:
                    result = ErrorCode.CommandUnavailable;
                    break;
                case ParseException.ErrorCode.NotInitialized:
                    result = ErrorCode.NotInitialized;
                    break;
                case ParseException.ErrorCode.IncorrectType:
                    result = ErrorCode.IncorrectType;
                    break;
                case ParseException.ErrorCode.InvalidChannelName:
                    result = ErrorCode.InvalidChannelName;
                    break;
                case ParseException.ErrorCode.PushMisconfigured:
                    result = ErrorCode.PushMisconfigured;
                    break;
                case ParseException.ErrorCode.ObjectTooLarge:
                    result = ErrorCode.ObjectTooLarge;
                    break;
                case ParseException.ErrorCode.OperationForbidden:
                    result = ErrorCode.OperationForbidden;
                    break;
                case ParseException.ErrorCode.CacheMiss:
                    result = ErrorCode.CacheMiss;
                    break;
                case ParseException.ErrorCode.InvalidNestedKey:
                    result = ErrorCode.InvalidNestedKey;
                    break;
                case ParseException.ErrorCode.InvalidFileName:
                    result = ErrorCode.InvalidFileName;
                    break;
                case ParseException.ErrorCode.InvalidACL:
                    result = ErrorCode.InvalidACL;
                    break;
                case ParseException.ErrorCode.Timeout:
                    result = ErrorCode.Timeout;
                    break;
                case ParseException.ErrorCode.InvalidEmailAddress:
                    result = ErrorCode.InvalidEmailAddress;
                    break;
                case ParseException.ErrorCode.DuplicateValue:
                    result = ErrorCode.DuplicateValue;
                    break;
                case ParseException.ErrorCode.InvalidRoleName:
                    result = ErrorCode.InvalidRoleName;
                    break;
                case ParseException.ErrorCode.ExceededQuota:
                    result = ErrorCode.ExceededQuota;
                    break;
                case ParseException.ErrorCode.ScriptFailed:
                    result = ErrorCode.ScriptFailed;
                    break;
                case ParseException.ErrorCode.UsernameMissing:
                    result = ErrorCode.UsernameMissing;
                    break;
                case ParseException.ErrorCode.PasswordMissing:
                    result = ErrorCode.PasswordMissing;
                    break;
                case ParseException.ErrorCode.UsernameTaken:
                    result = ErrorCode.UsernameTaken;
                    break;
                case ParseException.ErrorCode.EmailTaken:
                    result = ErrorCode.EmailTaken;
                    break;
                case ParseException.ErrorCode.EmailMissing:
                    result = ErrorCode.EmailMissing;
                    break;
                case ParseException.ErrorCode.EmailNotFound:
                    result = ErrorCode.EmailNotFound;
                    break;
                case ParseException.ErrorCode.SessionMissing:
                    result = ErrorCode.SessionMissing;
                    break;
                case ParseException.ErrorCode.MustCreateUserThroughSignup:
                    result = ErrorCode.MustCreateUserThroughSignup;
                    break;
                case ParseException.ErrorCode.AccountAlreadyLinked:
                    result = ErrorCode.AccountAlreadyLinked;
                    break;
                case ParseException.ErrorCode.LinkedIdMissing:
                    result = ErrorCode.LinkedIdMissing;
                    break;
                case ParseException.ErrorCode.InvalidLinkedSession:
                    result = ErrorCode.InvalidLinkedSession;
                    break;
                case ParseException.ErrorCode.UnsupportedService:
                    result = ErrorCode.UnsupportedService;
                    break;
                // OtherCause is also the starting value, so this case only makes the mapping
                // explicit.
                case ParseException.ErrorCode.OtherCause:
                    result = ErrorCode.OtherCause;
                    break;
                case ParseException.ErrorCode.InternalServerError:
                    result = ErrorCode.InternalServerError;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Searches only the direct InnerExceptions and returns the first ParseException found; one
        /// wrapped inside a nested AggregateException is not found. A null argument or no match
        /// gives null, which the callers report as OtherCause.
        /// </summary>
        private static ParseException GetParseException(AggregateException aggregateException)
        {
            if (aggregateException == null)
                return null;

            foreach (var exception in aggregateException.InnerExceptions)
            {
                if(exception is ParseException)
                    return exception as ParseException;
            }

            return null;
        }

        /// <summary>
        /// Calls at most one of the two callbacks for a finished task and returns whether it
        /// succeeded. Null is checked first, then cancellation, then fault; a null or cancelled
        /// task is reported as TaskCancelled. Example: SignUpAsync faults with a ParseException
        /// whose code is UsernameTaken, so onError receives ErrorCode.UsernameTaken and the method
        /// returns false. A null callback is simply skipped.
        /// </summary>
        private static bool CheckSuccess(string taskName, Task task, Action onSuccess, Action<ErrorCode> onError)
        {
            if (task == null)
            {
                Debug.LogError(string.Format("GameServer: Task[{0}] is null", taskName));
                if (onError != null)
                    onError(ErrorCode.TaskCancelled);
                return false;
            }
            else if (task.IsCanceled)
            {
                Debug.LogWarning(string.Format("GameServer: Task[{0}] cancelled", taskName));
                if (onError != null)
                    onError(ErrorCode.TaskCancelled);
                return false;
            }
            else if (task.IsFaulted)
            {
                var parseException = GetParseException(task.Exception);
                // A fault with no ParseException among its inner exceptions is reported as
                // OtherCause.
                var errorCode = parseException != null ? parseException.Code : ParseException.ErrorCode.OtherCause;

                Debug.LogError(string.Format("GameServer: Task[{0}] failed with error [{1}]", taskName, errorCode));
                if(onError != null)
                    onError(ConvertToErrorCode(errorCode));
                return false;
            }

            Debug.Log(string.Format("GameServer: Task[{0}] successed", taskName));
            if (onSuccess != null)
                onSuccess();

            return true;
        }

        /// <summary>
        /// Same checks as the overload above. On success, onSuccess receives successParam, which
        /// the caller supplies instead of reading it from the task.
        /// </summary>
        private static bool CheckSuccess<T>(string taskName, Task task, T successParam, Action<T> onSuccess, Action<ErrorCode> onError)
        {
            if (task == null)
            {
                Debug.LogError(string.Format("GameServer: Task[{0}] is null", taskName));
                if (onError != null)
                    onError(ErrorCode.TaskCancelled);
                return false;
            }
            else if (task.IsCanceled)
            {
                Debug.LogWarning(string.Format("GameServer: Task[{0}] cancelled", taskName));
                if (onError != null)
                    onError(ErrorCode.TaskCancelled);
                return false;
            }
            else if (task.IsFaulted)
            {
                var parseException = GetParseException(task.Exception);
                var errorCode = parseException != null ? parseException.Code : ParseException.ErrorCode.OtherCause;
                
                Debug.LogError(string.Format("GameServer: Task[{0}] failed with error [{1}]", taskName, errorCode));
                if (onError != null)
                    onError(ConvertToErrorCode(errorCode));
                return false;
            }

            Debug.Log(string.Format("GameServer: Task[{0}] successed", taskName));
            if (onSuccess != null)
                onSuccess(successParam);

            return true;
        }

        /// <summary>
        /// ParseClient.Initialize sets the application id and .NET key used by every later Parse
        /// call, so this must run before any other method here.
        /// </summary>
        public void Init()
        {
            ParseClient.Initialize("YOUR_PARSE_APPLICATION_ID",
                                   "YOUR_PARSE_DOTNET_KEY");
        }

        /// <summary>
        /// Signs up a new Parse user with a Nickname and an RP counter that starts at 0. On
        /// success, Parse makes the new user ParseUser.CurrentUser.
        /// </summary>
        public void CreatePlayer(string nickName, string userLoginName, string password, Action onSuccess, Action<ErrorCode> onError)
        {
            var user = new ParseUser()
            {
                Username = userLoginName,
                Password = password,
            };

            user["RP"] = 0;
            user["Nickname"] = nickName;

            Debug.Log(string.Format("GameServer: create new user login={0}", userLoginName));

            // The task is not awaited, so CreatePlayer returns before the result is known;
            // CheckSuccess reports it under the name CreatePlayer once the sign-up finishes.
            user.SignUpAsync().ContinueWith(t => CheckSuccess("CreatePlayer", t, onSuccess, onError));
        }

        /// <summary>
        /// Uses a random GUID for both the login name and the password. Neither value is returned
        /// or stored here, so later use of the account depends on the session Parse keeps for
        /// ParseUser.CurrentUser.
        /// </summary>
        public void CreatePlayer(string nickName, Action onSuccess, Action<ErrorCode> onError)
        {
            string userLoginName = Guid.NewGuid().ToString();
            string password = Guid.NewGuid().ToString();

            CreatePlayer(nickName, userLoginName, password, onSuccess, onError);    
        }

        public void LoginPlayer(string userLoginName, string password, Action onSuccess, Action<ErrorCode> onError)
        {
            // On success, Parse makes this user ParseUser.CurrentUser, which the update and load
            // methods rely on.
            ParseUser.LogInAsync(userLoginName, password).ContinueWith(t => CheckSuccess("LoginPlayer", t, onSuccess, onError));
        }

        /// <summary>
        /// Only checks whether a session is cached locally and never contacts the server. A missing
        /// user is reported as UserNotLogged.
        /// </summary>
        public void LoginSavedUser(Action onSuccess, Action<ErrorCode> onError)
        {
            if (ParseUser.CurrentUser != null)
            {
                if (onSuccess != null)
                    onSuccess();
            }
            else
            {
                if (onError != null)
                    onError(ErrorCode.UserNotLogged);
            }
        }

        /// <summary>
        /// Signs up a player with random credentials only when no current user exists; if one is
        /// present, onSuccess runs at once and nickName is ignored.
        /// </summary>
        public void CreateUserIfNeed(string nickName, Action onSuccess, Action<ErrorCode> onError)
        {
            if (ParseUser.CurrentUser == null)
            {
                CreatePlayer(nickName, onSuccess, onError);
            }
            else
            {
                if (onSuccess != null)
                    onSuccess();
            }
        }

        public void UpdateNickname(string newNickname, Action onSuccess, Action<ErrorCode> onError)
        {
            // Needs a current user: with none, this line throws before any task starts, and
            // neither callback runs. The nickname is set locally first, then SaveAsync sends it.
            ParseUser.CurrentUser["Nickname"] = newNickname;
            ParseUser.CurrentUser.SaveAsync().ContinueWith(t => CheckSuccess("UpdateNickname", t, onSuccess, onError));
        }

        public void UpdateRP(int rpInc, Action onSuccess, Action<ErrorCode> onError)
        {
            // Increment records a delta rather than a new value, so Parse applies it on the
            // server. Example: stored RP 10 and rpInc -3 give 7 after the save; an rpInc of 0
            // still triggers a save.
            ParseUser.CurrentUser.Increment("RP", rpInc);
            ParseUser.CurrentUser.SaveAsync().ContinueWith(t => CheckSuccess("UpdateRP", t, onSuccess, onError));
        }

        public void LoadUserData(bool force, Action onSuccess, Action<ErrorCode> onError)
        {
            // Without a current user, UserNotLogged is reported and no task is started.
            if (ParseUser.CurrentUser == null)
            {
                Debug.LogError("Gameserver: LoadUserData error - User not created or logged in");
                if (onError != null)
                    onError(ErrorCode.UserNotLogged);
                return;
            }

            if (force)
            {
                // With force, the user is always reloaded from the server. Otherwise
                // FetchIfNeededAsync fetches only when the local object has no data yet. The two
                // paths log under different task names.
                ParseUser.CurrentUser.FetchAsync().ContinueWith(t => CheckSuccess("LoadUserData_Force", t, onSuccess, onError));
            }
            else
            {
                ParseUser.CurrentUser.FetchIfNeededAsync().ContinueWith(t => CheckSuccess("LoadUserData", t, onSuccess, onError));
            }

        }
    }
}
