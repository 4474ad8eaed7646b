/*
 * Holds one user's name, password hash and encrypted key as read from an SQLite row. It can
 * validate the row and make a deep copy.
 */
using System;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
using BRATEVEL.Common;
using System.IO.Ports;
using System.Management;
using Twilio;
using Twilio.Exceptions;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;
using BRATEVEL.BTD.AnyClient;
using Vonage;
using Vonage.Request;
using Vonage.Messaging;
using Vonage.Common;
using System.Net.Http;
using MimeKit;
using MimeKit.Utils;
using MailKit.Security;
using MailKit.Net.Smtp;
using MailKit;

namespace WelveRen
{
	public class User
	{
		public string UserName { get; set; } = "";
		public byte[] PasswordHash { get; set; }
		public byte[] EncryptedEncryptionKey { get; set; }
		public User Copy()
		{
			// Both arrays get new storage and their contents are copied, so changes to the copy
			// never touch this user. Both arrays must be non-null.
			User newUser = new User { UserName = UserName, PasswordHash = new byte[PasswordHash.Length], EncryptedEncryptionKey = new byte[EncryptedEncryptionKey.Length] };
			Array.Copy(PasswordHash, newUser.PasswordHash, PasswordHash.Length);
			Array.Copy(EncryptedEncryptionKey, newUser.EncryptedEncryptionKey, EncryptedEncryptionKey.Length);

			return newUser;
		}

		/// <summary>
		/// Returns false for an empty user name or a hash that is not 36 bytes, but the fields are
		/// filled either way. The UserName and PasswordHash columns must not be NULL, since the
		/// casts require a string and a byte array.
		/// </summary>
		public bool DBReadPlainTextUsers(SQLiteDataReader reader)
		{
			long ID = (long)reader["ID"];
			UserName = (string)reader["UserName"];
			PasswordHash = (byte[])reader["PasswordHash"];
			// Stores the column ordinal in a static field of the form class, so it is shared
			// across all users read.
			WelveRen.UserEncryptedKeyOrdinal = reader.GetOrdinal("EncryptedKey");
			if (WelveRen.UserEncryptedKeyOrdinal >= 0)
			{
				if (reader["EncryptedKey"] == DBNull.Value)
				{
					// A NULL key becomes a fresh 48-byte array, so EncryptedEncryptionKey is never
					// null after a read.
					EncryptedEncryptionKey = new byte[48];
				}
				else
				{
					EncryptedEncryptionKey = (byte[])reader["EncryptedKey"];
				}
			}
			else
			{
				EncryptedEncryptionKey = new byte[48];
			}

			if (UserName == "") return false;
			if (PasswordHash.Length != 36) return false;

			return true;
		}
	}
}
