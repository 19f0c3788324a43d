// Stands in for System.DirectoryServices.AccountManagement (absent in Mono): the members ActiveDirectoryHelper calls.
// No domain here: the machine store holds the accounts of appSettings "DirectoryAccounts",
// e.g. "User:jdoe=S-1-5-21-1-2-3-1001;Group:NetCimAdmins=S-1-5-21-1-2-3-1002" (type User, Group or Computer).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
  public enum ContextType { Machine, Domain }

  public enum IdentityType { Sid }

  public class MultipleMatchesException : Exception
  {
    public MultipleMatchesException(string message) : base(message) { }
  }

  public sealed class PrincipalContext : IDisposable
  {
    public PrincipalContext(ContextType contextType)
    {
      if (contextType != ContextType.Machine)
        throw new NotSupportedException($"No {contextType} store here, only the machine accounts of appSettings DirectoryAccounts.");
      ContextType = contextType;
    }

    public ContextType ContextType { get; }

    internal IEnumerable<Principal> Accounts()
    {
      foreach (var entry in (ConfigurationManager.AppSettings["DirectoryAccounts"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var part = entry.Trim().Split(':', '=');
        var type = part[0].ToLowerInvariant();
        var principal = type == "group" ? new GroupPrincipal(this) : type == "computer" ? new ComputerPrincipal(this) : (Principal)new UserPrincipal(this);
        principal.Name = principal.SamAccountName = part[1];
        principal.Sid = new SecurityIdentifier(part[2]);
        yield return principal;
      }
    }

    public void Dispose() { }
  }

  public abstract class Principal : IDisposable
  {
    protected Principal(PrincipalContext context, string objectClass)
    {
      Context = context;
      StructuralObjectClass = objectClass;
    }

    public PrincipalContext Context { get; }
    public ContextType ContextType => Context.ContextType;
    public string StructuralObjectClass { get; }
    public string Name { get; set; }
    public string SamAccountName { get; set; }
    /// <summary>
    /// DisplayName, UserPrincipalName and DistinguishedName are never set, so they are always null
    /// in this stub, whereas the real classes fill them from the store.
    /// </summary>
    public string DisplayName { get; }
    public string UserPrincipalName { get; }
    public string DistinguishedName { get; }
    public SecurityIdentifier Sid { get; internal set; }

    public static Principal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
    {
      var sid = new SecurityIdentifier(identityValue);
      var found = context.Accounts().Where(p => p.Sid == sid).ToList();
      if (found.Count > 1)
        throw new MultipleMatchesException($"{found.Count} accounts have the SID {sid}.");
      return found.FirstOrDefault();
    }

    // A filter value ending in '*' matches as a prefix, otherwise exactly; case is ignored.
    internal bool Matches(Principal filter) =>
      filter.StructuralObjectClass == StructuralObjectClass && Like(Name, filter.Name) && Like(SamAccountName, filter.SamAccountName);

    /// <summary>
    /// A '*' anywhere but at the end is compared here as a plain character, whereas the real
    /// query-by-example reads '*' as a wildcard in any position.
    /// </summary>
    private static bool Like(string value, string filter) =>
      filter == null || (filter.EndsWith("*")
        ? value.StartsWith(filter.Substring(0, filter.Length - 1), StringComparison.OrdinalIgnoreCase)
        : string.Equals(value, filter, StringComparison.OrdinalIgnoreCase));

    public void Dispose() { }
  }

  public class UserPrincipal : Principal
  {
    public UserPrincipal(PrincipalContext context) : base(context, "user") { }

    public static UserPrincipal Current
    {
      get
      {
        var context = new PrincipalContext(ContextType.Machine);
        return context.Accounts().OfType<UserPrincipal>().FirstOrDefault(p => string.Equals(p.SamAccountName, Environment.UserName, StringComparison.OrdinalIgnoreCase))
          ?? new UserPrincipal(context) { Name = Environment.UserName, SamAccountName = Environment.UserName };
      }
    }
  }

  public class GroupPrincipal : Principal
  {
    public GroupPrincipal(PrincipalContext context) : base(context, "group") { }
  }

  public class ComputerPrincipal : Principal
  {
    public ComputerPrincipal(PrincipalContext context) : base(context, "computer") { }
  }

  public sealed class PrincipalSearcher : IDisposable
  {
    private readonly Principal filter;

    public PrincipalSearcher(Principal queryFilter)
    {
      filter = queryFilter;
    }

    public Principal FindOne() => FindAll().FirstOrDefault();

    public IEnumerable<Principal> FindAll() => filter.Context.Accounts().Where(p => p.Matches(filter)).ToList();

    public object GetUnderlyingSearcher() => throw new InvalidOperationException("Only a domain store has a directory searcher.");

    public void Dispose() { }
  }
}
