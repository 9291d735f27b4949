/*
 * Contract for stored login data: user name, index number and password, the token with its expiry
 * and rights, permission flags, and calls that save or clear them.
 */
using System;
using System.Collections.Generic;

namespace LanveTro.App.Security
{
	public interface ICredentialStore
	{
		string Username { get; }
        short? IndexNumber { get; }
		string Password { get; }
		string Token { get; }
		DateTime? TokenExpireDate { get; }
        IEnumerable<string> Rights { get; }
		bool HasTerms { get; }
		bool CanOrder { get; }
		bool CanRequestOrder { get; }

        bool HasCredentials();
        void SaveCredentials(string userName, short indexNumber, string password);
		void SaveToken(string token, DateTime expireDate, string right);
        void Clear();
    }
}
