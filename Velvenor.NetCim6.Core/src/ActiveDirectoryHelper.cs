/*
 * Looks up Windows users, groups and computers through System.DirectoryServices.AccountManagement
 * and turns each principal it finds into the permission layer's Account type. The local machine
 * store is always searched first; the domain is searched only when the current process user's
 * principal reports a Domain context. The public methods choose which contexts and account types
 * to try and in what order, while the private helpers open a PrincipalContext per search and log
 * and swallow lookup errors, so a failed search yields null or an empty list instead of an
 * exception. For domain principals, GetAccount resolves a NetBIOS domain name over LDAP and caches
 * it in an instance dictionary, which parallel result mapping can read and write from several
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Linq;
using Velvenor.NetCim6.Common.Permission;
using Account = Velvenor.NetCim6.Common.Permission.Account;
using ContextType = Velvenor.NetCim6.Common.Permission.ContextType;

namespace Velvenor.NetCim6.Core
{
	internal class ActiveDirectoryHelper : IActiveDirectoryHelper
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// NetBIOS names keyed by the LDAP partitions URL built in GetNetBiosName; filled lazily on
		/// first lookup per domain, never cleared, and shared by every call on this instance.
		/// </summary>
		private readonly Dictionary<string, string> netbiosNames = new Dictionary<string, string>();

		/// <summary>
		/// Returns the first hit in a fixed order: machine user, machine group, then, in a domain,
		/// domain user, domain group and domain computer. Each ?? runs the next search only while
		/// nothing has been found, so a local account shadows a domain account of the same name. A
		/// null or empty name returns null without touching the directory.
		/// </summary>
		public Account CheckAccountName(string name)
		{
			Log.DebugFormat("CheckAccountName '{0}'.", name);

			Account result = null;

			if (!String.IsNullOrEmpty(name))
			{
				// get the current context type
				System.DirectoryServices.AccountManagement.ContextType currentContextType = System.DirectoryServices.AccountManagement.UserPrincipal.Current.ContextType;
				Log.DebugFormat("CurrentContextType: '{0}'.", currentContextType);

				result = FindOneAccountByName(name, System.DirectoryServices.AccountManagement.ContextType.Machine, AccountType.User);
				result = result ?? FindOneAccountByName(name, System.DirectoryServices.AccountManagement.ContextType.Machine, AccountType.Group);

				if (currentContextType == System.DirectoryServices.AccountManagement.ContextType.Domain)
				{
					result = result ?? FindOneAccountByName(name, System.DirectoryServices.AccountManagement.ContextType.Domain, AccountType.User);
					result = result ?? FindOneAccountByName(name, System.DirectoryServices.AccountManagement.ContextType.Domain, AccountType.Group);
					result = result ?? FindOneAccountByName(name, System.DirectoryServices.AccountManagement.ContextType.Domain, AccountType.Computer);
				}
			}

			Log.Debug("End CheckAccountName.");

			return result;
		}

		/// <summary>
		/// Tries the machine store, then the domain only when the current user is a domain
		/// principal. Returns null for a null or empty SID or when neither context knows it.
		/// </summary>
		public Account FindAccountBySid(string sid)
		{
			Log.DebugFormat("FindAccountBySid '{0}'.", sid);

			Account result = null;

			if (!String.IsNullOrEmpty(sid))
			{
				// get the current context type
				System.DirectoryServices.AccountManagement.ContextType currentContextType = System.DirectoryServices.AccountManagement.UserPrincipal.Current.ContextType;
				Log.DebugFormat("CurrentContextType: '{0}'.", currentContextType);

				result = FindOneAccountBySid(sid, System.DirectoryServices.AccountManagement.ContextType.Machine);

				if (currentContextType == System.DirectoryServices.AccountManagement.ContextType.Domain)
				{
					result = result ?? FindOneAccountBySid(sid, System.DirectoryServices.AccountManagement.ContextType.Domain);
				}
			}

			Log.Debug("End FindAccountBySid.");

			return result;
		}

		/// <summary>
		/// Runs a prefix search per context and account type and concatenates the hits, so the list
		/// can exceed resultLimit before the final trim. Example with resultLimit 10: 3 machine
		/// users, 2 machine groups and 10 domain users give 15 accounts, which are sorted by Name
		/// and cut to the first 10. A null searchValue becomes the pattern "*" and matches
		/// everything.
		/// </summary>
		public IEnumerable<Account> FindAccounts(string searchValue, int resultLimit)
		{
			Log.DebugFormat("FindAccounts '{0}'. ResultLimit: {1}", searchValue, resultLimit);

			// get the current context type
			System.DirectoryServices.AccountManagement.ContextType currentContextType = System.DirectoryServices.AccountManagement.UserPrincipal.Current.ContextType;
			Log.DebugFormat("CurrentContextType: '{0}'.", currentContextType);

			// list with accounts
			List<Account> accounts = FindAllAccountsByName(searchValue, System.DirectoryServices.AccountManagement.ContextType.Machine, AccountType.User, resultLimit);
			accounts.AddRange(FindAllAccountsByName(searchValue, System.DirectoryServices.AccountManagement.ContextType.Machine, AccountType.Group, resultLimit));

			if (currentContextType == System.DirectoryServices.AccountManagement.ContextType.Domain)
			{
				accounts.AddRange(FindAllAccountsByName(searchValue, System.DirectoryServices.AccountManagement.ContextType.Domain, AccountType.User, resultLimit));
				accounts.AddRange(FindAllAccountsByName(searchValue, System.DirectoryServices.AccountManagement.ContextType.Domain, AccountType.Group, resultLimit));
				accounts.AddRange(FindAllAccountsByName(searchValue, System.DirectoryServices.AccountManagement.ContextType.Domain, AccountType.Computer, resultLimit));
			}

			Log.DebugFormat("End FindAccounts. {0} Accounts found.", accounts.Count);

			// OrderBy and Take are deferred, so the sort and trim run only when the caller
			// enumerates the result.
			return accounts.OrderBy(x => x.Name).Take(resultLimit);
		}

		/// <summary>
		/// The sids sequence is enumerated several times (count, log text, and once per searched
		/// context), so a lazily computed sequence is evaluated again each time. Domain hits are
		/// appended after machine hits.
		/// </summary>
		public IEnumerable<Account> FindAccountsBySids(IEnumerable<string> sids)
		{
			Log.DebugFormat("FindAccountsBySids, Number of SIDs: '{0}' SIDs: '{1}'.", sids.Count(), String.Join(", ", sids));

			// get the current context type
			System.DirectoryServices.AccountManagement.ContextType currentContextType = System.DirectoryServices.AccountManagement.UserPrincipal.Current.ContextType;
			Log.DebugFormat("CurrentContextType: '{0}'.", currentContextType);

			// list with accounts
			List<Account> accounts = FindAccountsBySids(sids, System.DirectoryServices.AccountManagement.ContextType.Machine);

			if (currentContextType == System.DirectoryServices.AccountManagement.ContextType.Domain)
			{
				accounts.AddRange(FindAccountsBySids(sids, System.DirectoryServices.AccountManagement.ContextType.Domain));
			}

			Log.DebugFormat("End FindAccountsBySids. {0} Accounts found.", accounts.Count);

			return accounts;
		}

		/// <summary>
		/// Query-by-example search: GetFilterPrincipal builds a template and FindOne returns the
		/// first matching principal or null. Any exception is logged and turned into null, so
		/// CheckAccountName simply moves on to its next search.
		/// </summary>
		private Account FindOneAccountByName(string searchValue, System.DirectoryServices.AccountManagement.ContextType contextType, AccountType accountType)
		{
			Log.DebugFormat("FindOneAccountByName, searchValue: '{0}', contextType: '{1}', accountType: '{2}'", searchValue, contextType.ToString(), accountType.ToString());
			Account result = null;

			try
			{
				using (var principalContext = new PrincipalContext(contextType))
				{
					using (var filterPrincipal = this.GetFilterPrincipal(accountType, searchValue, principalContext))
					using (var searcher = new PrincipalSearcher(filterPrincipal))
					{
						using (var principal = searcher.FindOne())
						{
							if (principal != null)
							{
								Log.Debug("Account found.");
								result = GetAccount(principal, contextType, accountType);
							}
						}
					}
				}
			}
			catch (ArgumentException e)
			{
				// most likely the name is not valid
				Log.Warn(String.Format(CultureInfo.InvariantCulture, "No account found for name '{0}'.", searchValue), e);
			}
			catch (Exception e)
			{
				// invalid name or name not found or other error
				Log.Warn($"An unexpected error occurred while searching account for name '{searchValue}' in context '{contextType}'", e);
			}

			Log.Debug("End FindOneAccountByName.");

			return result;
		}

		/// <summary>
		/// One PrincipalContext serves all SIDs. MultipleMatchesException or ArgumentException
		/// skips only that SID; any other exception ends the loop, but accounts collected before it
		/// are still returned. The account type comes from the principal's structural object class.
		/// </summary>
		private List<Account> FindAccountsBySids(IEnumerable<string> sids, System.DirectoryServices.AccountManagement.ContextType contextType)
		{
			Log.DebugFormat("FindAccountsBySids, sids: '{0}', contextType: '{1}'", String.Join(", ", sids), contextType.ToString());
			var result = new List<Account>();

			try
			{
				using (var principalContext = new PrincipalContext(contextType))
				{
					foreach (var sid in sids)
					{
						try
						{
							// FindByIdentity yields null when no principal has this SID, which
							// just leaves that SID out of the result.
							using (var principal = Principal.FindByIdentity(principalContext, IdentityType.Sid, sid))
							{
								if (principal != null)
								{
									Log.Debug("Account found.");
									result.Add(GetAccount(principal, contextType, GetAccountType(principal.StructuralObjectClass)));
								}
							}
						}
						catch (MultipleMatchesException e)
						{
							Log.Warn(String.Format(CultureInfo.InvariantCulture, "Multiple Matches found for SID '{0}'.", sid), e);
						}
						catch (ArgumentException e)
						{
							// most likely the SID is not valid
							Log.Warn(String.Format(CultureInfo.InvariantCulture, "No account found for invalid SID '{0}'.", sid), e);
						}
					}
				}
			}
			catch (Exception e)
			{
				// invalid SID or SID not found or other error
				Log.Warn($"An unexpected error occurred while searching accounts for sids in context '{contextType}'", e);
			}

			Log.Debug("End FindOneAccountsBySids.");

			return result;
		}

		/// <summary>
		/// Single-SID counterpart of the list version; every failure is logged and gives null.
		/// </summary>
		private Account FindOneAccountBySid(string sid, System.DirectoryServices.AccountManagement.ContextType contextType)
		{
			Log.DebugFormat("FindOneAccountBySid, sid: '{0}', contextType: '{1}'", sid, contextType.ToString());
			Account result = null;

			try
			{
				using (var principalContext = new PrincipalContext(contextType))
				{
					using (var principal = Principal.FindByIdentity(principalContext, IdentityType.Sid, sid))
					{
						if (principal != null)
						{
							Log.Debug("Account found.");
							result = GetAccount(principal, contextType, GetAccountType(principal.StructuralObjectClass));
						}
					}
				}
			}
			catch (MultipleMatchesException e)
			{
				Log.Warn(String.Format(CultureInfo.InvariantCulture, "Multiple Matches found for SID '{0}'.", sid), e);
			}
			catch (ArgumentException e)
			{
				// most likely the SID is not valid
				Log.Warn(String.Format(CultureInfo.InvariantCulture, "No account found for invalid SID '{0}'.", sid), e);
			}
			catch (Exception e)
			{
				// invalid SID or SID not found or other error
				Log.Warn($"An unexpected error occurred while searching account for sid '{sid}' in context '{contextType}'", e);
			}

			Log.Debug("End FindOneAccountBySid.");

			return result;
		}

		/// <summary>
		/// A trailing "*" turns searchValue into a prefix match, e.g. "adm" becomes "adm*", applied
		/// to Name for groups and computers and to SamAccountName for users. Never returns null: a
		/// failed search yields an empty list.
		/// </summary>
		private List<Account> FindAllAccountsByName(
			string searchValue,
			System.DirectoryServices.AccountManagement.ContextType contextType,
			AccountType accountType,
			int resultLimit)
		{
			Log.DebugFormat("FindAllGroupsByName, searchValue: '{0}', contextType: '{1}'", searchValue, contextType.ToString());
			List<Account> result = null;

			try
			{
				using (var principalContext = new PrincipalContext(contextType))
				{
					using (var filterPrincipal = this.GetFilterPrincipal(accountType, $"{searchValue}*", principalContext))
					using (var searcher = new PrincipalSearcher(filterPrincipal))
					{
						// With resultLimit 50 this sets SizeLimit 50 and PageSize 51. Machine
						// searches get no limit here, so FindAccounts' final Take is what trims
						// them.
						if (contextType == System.DirectoryServices.AccountManagement.ContextType.Domain)
						{
							// set limit, prevents crash when domain does not accept search without specified limit
							// PageSize must be greater than SizeLimit else no limit is applied!
							((DirectorySearcher)searcher.GetUnderlyingSearcher()).SizeLimit = resultLimit;
							((DirectorySearcher)searcher.GetUnderlyingSearcher()).PageSize = resultLimit + 1;
						}

						// FindAll is materialized before AsParallel, and GetAccount then runs on
						// several threads, so domain results call GetNetBiosName concurrently;
						// that is why the cache insert is locked. Result order is not preserved,
						// which FindAccounts later sorts anyway.
						result = searcher.FindAll()
										 .ToList()
										 .AsParallel()
										 .Select(principal => GetAccount(principal, contextType, accountType))
										 .ToList();
					}
				}
			}
			catch (ArgumentException e)
			{
				// most likely the name is not valid
				Log.Warn(String.Format(CultureInfo.InvariantCulture, "No account found for name '{0}'.", searchValue), e);
			}
			catch (Exception e)
			{
				// invalid name or name not found or other error
				Log.Warn($"An unexpected error occurred while searching account for name '{searchValue}' in context '{contextType}'", e);
			}

			Log.Debug("End FindAllGroupsByName.");

			return result ?? new List<Account>();
		}

		/// <summary>
		/// Any value other than Domain or Machine, such as ApplicationDirectory, maps to Machine.
		/// </summary>
		private ContextType ConvertContextType(System.DirectoryServices.AccountManagement.ContextType src)
		{
			switch (src)
			{
				case System.DirectoryServices.AccountManagement.ContextType.Domain:
					return ContextType.Domain;
				case System.DirectoryServices.AccountManagement.ContextType.Machine:
					return ContextType.Machine;
				default:
					return ContextType.Machine;
			}
		}

		/// <summary>
		/// Groups and computers are matched on Name, while users and any other type are matched on
		/// SamAccountName; wildcards in searchValue are passed through to the search.
		/// </summary>
		private Principal GetFilterPrincipal(AccountType type, string searchValue, PrincipalContext principalContext)
		{
			switch (type)
			{
				case AccountType.Group:
					return new GroupPrincipal(principalContext) { Name = searchValue };
				case AccountType.Computer:
					return new ComputerPrincipal(principalContext) { Name = searchValue };
				default:
					return new UserPrincipal(principalContext) { SamAccountName = searchValue };
			}
		}

		/// <summary>
		/// "user", any unknown class and null all fall to the default and map to User.
		/// </summary>
		private AccountType GetAccountType(string structuralObjectClass)
		{
			switch (structuralObjectClass)
			{
				case "group":
					return AccountType.Group;
				case "computer":
					return AccountType.Computer;
				default:
					return AccountType.User;
			}
		}

		/// <summary>
		/// Only domain principals get a DomainName; machine accounts keep it null. The SID is
		/// stored in its string form, which FindAccountsBySids and ResolveSids later compare
		/// against.
		/// </summary>
		private Account GetAccount(Principal principal, System.DirectoryServices.AccountManagement.ContextType contextType, AccountType accountType)
		{
			string netbiosName = null;
			if (contextType == System.DirectoryServices.AccountManagement.ContextType.Domain)
			{
				netbiosName = GetNetBiosName(principal.DistinguishedName);
			}

			return new Account
			{
				Name = principal.Name,
				DisplayName = principal.DisplayName,
				SamAccountName = principal.SamAccountName,
				UserPrincipalName = principal.UserPrincipalName,
				Sid = principal.Sid.ToString(),
				ContextType = ConvertContextType(contextType),
				AccountType = accountType,
				DomainName = netbiosName
			};
		}

		private string GetNetBiosName(string dn)
		{
			string result = null;

			try
			{
				string ldapUrl = "LDAP://CN=Partitions,CN=Configuration" + dn.Substring(dn.IndexOf(",DC="));

				// A cache hit returns without any LDAP query.
				if (netbiosNames.ContainsKey(ldapUrl))
				{
					return netbiosNames[ldapUrl];
				}

				using (var dirEntry = new DirectoryEntry(ldapUrl))
				using (var searcher = new DirectorySearcher(dirEntry))
				{
					searcher.Filter = "netbiosname=*";
					searcher.PropertiesToLoad.Add("cn");

					using (var domainSearchResult = searcher.FindAll())
					{
						if (domainSearchResult.Count > 0)
						{
							result = domainSearchResult[0].Properties["CN"][0].ToString();
							// Parallel GetAccount calls can resolve the same URL at once, and
							// Dictionary.Add throws on a duplicate key, so the key is checked
							// again under the lock and the first writer's value is kept.
							lock (netbiosNames)
							{
								if (!netbiosNames.ContainsKey(ldapUrl))
								{
									netbiosNames.Add(ldapUrl, result);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warn("Unexpected error occurred while exploring netbios name", e);
			}

			return result;
		}

	}
}
