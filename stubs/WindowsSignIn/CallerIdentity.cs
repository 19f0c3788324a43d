// Stands in for the Windows sign-in of the WCF calls (none with basicHttpBinding security None under Mono):
// every call's ClaimsPrincipal.Current is the caller of appSettings "CallerName", "CallerSid" and "CallerGroupSids" (comma-separated).
using System;
using System.Configuration;
using System.Linq;
using System.Security.Claims;

namespace WindowsSignIn
{
  public static class CallerIdentity
  {
    public static void Install()
    {
      ClaimsPrincipal.ClaimsPrincipalSelector = () =>
      {
        var settings = ConfigurationManager.AppSettings;
        if (string.IsNullOrEmpty(settings["CallerName"]))
          return null;
        var claims = new[]
        {
          new Claim(ClaimTypes.Name, settings["CallerName"]),
          new Claim(ClaimTypes.PrimarySid, settings["CallerSid"] ?? throw new ConfigurationErrorsException("appSettings CallerSid is missing."))
        }.Concat((settings["CallerGroupSids"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(sid => new Claim(ClaimTypes.GroupSid, sid.Trim())));
        return new ClaimsPrincipal(new ClaimsIdentity(claims, "Windows"));
      };
    }
  }
}
