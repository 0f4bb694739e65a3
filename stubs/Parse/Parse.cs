// Stand-in for the Parse SDK (ParseClient, ParseObject, ParseUser, ParseException, ParseExtensions):
// the game's server runs in memory in this process. Calls answer with finished System.Threading.Tasks
// tasks; a failing call faults its task with the ParseException code the hosted server gives.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			OtherCause = -1,
			InternalServerError = 1,
			ConnectionFailed = 100,
			ObjectNotFound = 101,
			InvalidQuery = 102,
			InvalidClassName = 103,
			MissingObjectId = 104,
			InvalidKeyName = 105,
			InvalidPointer = 106,
			InvalidJSON = 107,
			CommandUnavailable = 108,
			NotInitialized = 109,
			IncorrectType = 111,
			InvalidChannelName = 112,
			PushMisconfigured = 115,
			ObjectTooLarge = 116,
			OperationForbidden = 119,
			CacheMiss = 120,
			InvalidNestedKey = 121,
			InvalidFileName = 122,
			InvalidACL = 123,
			Timeout = 124,
			InvalidEmailAddress = 125,
			DuplicateValue = 137,
			InvalidRoleName = 139,
			ExceededQuota = 140,
			ScriptFailed = 141,
			UsernameMissing = 200,
			PasswordMissing = 201,
			UsernameTaken = 202,
			EmailTaken = 203,
			EmailMissing = 204,
			EmailNotFound = 205,
			SessionMissing = 206,
			MustCreateUserThroughSignup = 207,
			AccountAlreadyLinked = 208,
			LinkedIdMissing = 250,
			InvalidLinkedSession = 251,
			UnsupportedService = 252
		}

		public ErrorCode Code { get; private set; }

		public ParseException(ErrorCode code, string message) : base(message)
		{
			Code = code;
		}
	}

	public static class ParseClient
	{
		// The server's user table: object id -> stored fields (with "username" and "password").
		internal static readonly Dictionary<string, Dictionary<string, object>> users = new Dictionary<string, Dictionary<string, object>>();
		internal static readonly object serverLock = new object();
		private static bool _initialized;
		private static int _nextObjectId;

		/// <summary>
		/// Both arguments are ignored in this stub; the real client keeps them to address its
		/// requests.
		/// </summary>
		public static void Initialize(string applicationId, string dotnetKey)
		{
			_initialized = true;
		}

		/// <summary>Host-facing: empties the server, forgets the current user and the initialisation.</summary>
		public static void HostReset()
		{
			lock (serverLock)
			{
				users.Clear();
				ParseUser.current = null;
				_initialized = false;
			}
		}

		// Runs one request against the server: a finished task, faulted with the request's ParseException.
		internal static Task<T> Call<T>(Func<T> request)
		{
			try
			{
				lock (serverLock)
				{
					if (!_initialized)
						throw new ParseException(ParseException.ErrorCode.NotInitialized, "ParseClient.Initialize was not called");
					return Task.FromResult(request());
				}
			}
			catch (ParseException e)
			{
				return Task.FromException<T>(e);
			}
		}

		internal static string NewObjectId()
		{
			return (++_nextObjectId).ToString("x10");
		}
	}

	public class ParseObject
	{
		// Local copy of the fields, the keys set since the last save, and pending increments.
		internal Dictionary<string, object> data = new Dictionary<string, object>();
		private readonly HashSet<string> _dirty = new HashSet<string>();
		private readonly Dictionary<string, long> _increments = new Dictionary<string, long>();

		public string ObjectId { get; internal set; }
		public bool IsDataAvailable { get; internal set; }

		public object this[string key]
		{
			get { return data[key]; }
			set
			{
				data[key] = value;
				_dirty.Add(key);
				_increments.Remove(key);
			}
		}

		public void Increment(string key, long amount)
		{
			object old;
			data[key] = (data.TryGetValue(key, out old) ? Convert.ToInt64(old) : 0) + amount;
			long pending;
			_increments.TryGetValue(key, out pending);
			_increments[key] = pending + amount;
		}

		public Task SaveAsync()
		{
			return ParseClient.Call(() =>
			{
				Dictionary<string, object> stored;
				// Here any object saves only into the user table and fails without a signed-up id,
				// unlike Parse, where saving an object with no id creates it.
				if (ObjectId == null || !ParseClient.users.TryGetValue(ObjectId, out stored))
					throw new ParseException(ParseException.ErrorCode.MustCreateUserThroughSignup, "a user must sign up before it is saved");
				WriteChanges(stored);
				return true;
			});
		}

		// Applies the local changes to the stored fields, then takes the stored fields back.
		internal void WriteChanges(Dictionary<string, object> stored)
		{
			foreach (var key in _dirty)
				stored[key] = data[key];
			foreach (var increment in _increments)
			{
				object old;
				stored[increment.Key] = (stored.TryGetValue(increment.Key, out old) ? Convert.ToInt64(old) : 0) + increment.Value;
			}
			_dirty.Clear();
			_increments.Clear();
			ReadFrom(stored);
		}

		internal void ReadFrom(Dictionary<string, object> stored)
		{
			data = new Dictionary<string, object>(stored);
			data.Remove("password");
			IsDataAvailable = true;
		}
	}

	public class ParseUser : ParseObject
	{
		internal static ParseUser current;

		public static ParseUser CurrentUser
		{
			get { return current; }
		}

		public string Username
		{
			get { object name; return data.TryGetValue("username", out name) ? (string)name : null; }
			set { this["username"] = value; }
		}

		public string Password
		{
			set { this["password"] = value; }
		}

		public Task SignUpAsync()
		{
			return ParseClient.Call(() =>
			{
				object password;
				if (string.IsNullOrEmpty(Username))
					throw new ParseException(ParseException.ErrorCode.UsernameMissing, "bad or missing username");
				if (!data.TryGetValue("password", out password) || string.IsNullOrEmpty((string)password))
					throw new ParseException(ParseException.ErrorCode.PasswordMissing, "password is required");
				if (FindByName(Username) != null)
					throw new ParseException(ParseException.ErrorCode.UsernameTaken, "username " + Username + " already taken");
				var stored = new Dictionary<string, object>();
				ObjectId = ParseClient.NewObjectId();
				ParseClient.users[ObjectId] = stored;
				WriteChanges(stored);
				current = this;
				return true;
			});
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return ParseClient.Call(() =>
			{
				var objectId = FindByName(username);
				if (objectId == null || !Equals(ParseClient.users[objectId]["password"], password))
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "invalid login parameters");
				var user = new ParseUser() { ObjectId = objectId };
				user.ReadFrom(ParseClient.users[objectId]);
				current = user;
				return user;
			});
		}

		private static string FindByName(string username)
		{
			foreach (var user in ParseClient.users)
			{
				if (Equals(user.Value["username"], username))
					return user.Key;
			}
			return null;
		}
	}

	public static class ParseExtensions
	{
		public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
		{
			return ParseClient.Call(() =>
			{
				Dictionary<string, object> stored;
				if (obj.ObjectId == null || !ParseClient.users.TryGetValue(obj.ObjectId, out stored))
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "object not found");
				obj.ReadFrom(stored);
				return obj;
			});
		}

		public static Task<T> FetchIfNeededAsync<T>(this T obj) where T : ParseObject
		{
			return obj.IsDataAvailable ? ParseClient.Call(() => obj) : obj.FetchAsync();
		}
	}
}
