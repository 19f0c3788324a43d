/*
 * Tests of the GUI's console-side helpers, with no database: the Convert extensions between
 * console and server enums in both directions, combining several console selections into one
 * server flags value, route values built from a filter object, two validation attributes with
 * their resource messages, and the resource classes' texts. Members and Flags enumerate enum
 * values so the round-trip checks cover every member except those named as having no counterpart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetcimGui.Utils;
using Velvenor.NetcimGui.Utils.Helpers;
using Velvenor.NetcimGui.Utils.Validation;
using Velvenor.NetcimGui.Web.Resources;
using Xunit;

namespace Velvenor.NetCim6.Gui.Tests
{
    public class GuiTests
    {
        /// <summary>
        /// All members of the enum except the ones passed, e.g. an Unknown that has no server
        /// counterpart.
        /// </summary>
        private static IEnumerable<T> Members<T>(params T[] without) => Enum.GetValues(typeof(T)).Cast<T>().Except(without);

        /// <summary>
        /// Members whose bits are all set in value; a zero-valued member would be included for any
        /// value, since HasFlag of zero is true.
        /// </summary>
        private static IEnumerable<T> Flags<T>(T value) where T : Enum => Enum.GetValues(typeof(T)).Cast<T>().Where(f => value.HasFlag(f));

        [Fact]
        public void EveryConsoleMemberMapsToAServerMemberAndBack()
        {
            // Each member must survive console to server and back unchanged.
            foreach (var m in Members(OsArchitectureEnum.Unknown)) Assert.Equal(m, m.Convert().Convert());
            foreach (var m in Members(OsVersionEnum.Unknown)) Assert.Equal(m, m.Convert().Convert());
            foreach (var m in Members(RoleEnum.Unauthorized)) Assert.Equal(m, m.Convert().Convert());
            foreach (var m in Members<HostStateEnum>()) Assert.Equal(m, m.Convert().Convert());
            foreach (var m in Members(LogLevelEnum.Unknown)) Assert.Equal(m, m.Convert().Convert());
            foreach (var m in Members(HostJobStateEnum.Unknown)) Assert.Equal(m, m.Convert().Convert());
            foreach (var m in Members<PackageSummaryStateEnum>()) Assert.Equal(m, m.Convert().Convert());
            foreach (var m in Members<HostGroupStateEnum>()) Assert.Equal(m, m.Convert().Convert());
            // Package entity types convert through the array overload, whose result is nullable,
            // hence .Value.
            foreach (var m in Members(PackageEntityTypeEnum.Empty)) Assert.Equal(m, new[] { m }.Convert().Value.Convert());
            // A console package state stands for one or more server states, each of which shows as that console state.
            foreach (var m in Members(PackageStateEnum.Unknown))
            {
                // Converting one package state yields a server flags value, split here into its
                // single flags.
                var states = Flags(new[] { m }.Convert().Value).ToList();
                Assert.NotEmpty(states);
                Assert.All(states, s => Assert.Equal(m, s.Convert()));
            }
        }

        [Fact]
        public void FilterSelectionsCombineIntoOneServerFilter()
        {
            // Several selections are combined with OR into one filter value.
            Assert.Equal(LogLevel.Info | LogLevel.Error, new[] { LogLevelEnum.Info, LogLevelEnum.Error }.Convert());
            // Unknown alone yields null rather than a value.
            Assert.Null(new[] { LogLevelEnum.Unknown }.Convert());
            Assert.Equal(HostJobState.Pending | HostJobState.Failed, new[] { HostJobStateEnum.Pending, HostJobStateEnum.Failed }.Convert());
            // The duplicated WaitingDistribute adds nothing; it maps to Sequenced and Forced,
            // Failed to Failed.
            Assert.Equal(PackageDistributionState.Sequenced | PackageDistributionState.Forced | PackageDistributionState.Failed,
                new[] { PackageStateEnum.WaitingDistribute, PackageStateEnum.Failed, PackageStateEnum.WaitingDistribute }.Convert());
            Assert.Null(new[] { PackageStateEnum.Unknown }.Convert());
            // Unknown architecture has no server value and throws; the reverse maps None back to
            // Unknown.
            Assert.Throws<NotImplementedException>(() => OsArchitectureEnum.Unknown.Convert());
            Assert.Equal(OsArchitectureEnum.Unknown, OSArchitecture.None.Convert());
        }

        [Fact]
        public void RouteValuesOfAFilterListItsCollectionByIndex()
        {
            // Page is null and must not appear among the keys.
            var values = RouteFilterHelper.BuildUrlParams(new { Name = "lab", HostGroupIDs = new List<int> { 4, 7 }, Page = (int?)null });

            // The list is expanded into one indexed key per element; ordinal sort puts the
            // bracketed keys before "Name".
            Assert.Equal(new[] { "HostGroupIDs[0]", "HostGroupIDs[1]", "Name" }, values.Keys.OrderBy(k => k, StringComparer.Ordinal));
            // Values keep their type; the second element stays the int 7.
            Assert.Equal(7, values["HostGroupIDs[1]"]);
            Assert.Equal("lab", values["Name"]);
        }

        private class Named : INamingContainer
        {
            public string Name { get; set; }
        }

        private class GroupModel
        {
            /// <summary>
            /// The list must have between 1 and 2 entries: {1, 2} passes, three entries or none
            /// fail.
            /// </summary>
            [RangeCollection(1, 2, ErrorMessageResourceType = typeof(HostGroupResource), ErrorMessageResourceName = nameof(HostGroupResource.Error_SelectHostGroup))]
            public List<int> HostGroupIDs { get; set; }

            /// <summary>
            /// Repeated names are refused; unnamed items are not counted as repeats, as the test
            /// shows.
            /// </summary>
            [UniqueNaming(ErrorMessageResourceType = typeof(HostGroupResource), ErrorMessageResourceName = nameof(HostGroupResource.Error_NameRequred))]
            public List<Named> Items { get; set; }
        }

        private static string[] Errors(GroupModel model)
        {
            var results = new List<ValidationResult>();
            // The final true makes the validator check every property attribute, not only
            // Required.
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results.Select(r => r.ErrorMessage).ToArray();
        }

        [Fact]
        public void ValidationAttributesRefuseWhatTheyCheckWithTheResourceMessage()
        {
            var names = new List<Named> { new Named { Name = "a" }, new Named(), new Named() };
            // Two items without a name do not clash, so this model is valid.
            Assert.Empty(Errors(new GroupModel { HostGroupIDs = new List<int> { 1, 2 }, Items = names }));

            // A second "a" makes the names repeat.
            names.Add(new Named { Name = "a" });
            Assert.Equal(new[] { HostGroupResource.Error_SelectHostGroup, HostGroupResource.Error_NameRequred },
                Errors(new GroupModel { HostGroupIDs = new List<int> { 1, 2, 3 }, Items = names }));
            // An empty item list passes, while an empty ID list breaks the range.
            Assert.Equal(new[] { HostGroupResource.Error_SelectHostGroup }, Errors(new GroupModel { HostGroupIDs = new List<int>(), Items = new List<Named>() }));
            // Pins the text of the message.
            Assert.Equal("Select host group", HostGroupResource.Error_SelectHostGroup);
        }

        [Fact]
        public void EveryResourcePropertyReturnsAText()
        {
            // All exported types of the resource assembly.
            var types = typeof(ErrorResource).Assembly.GetExportedTypes();
            var properties = types.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static)).Where(p => p.PropertyType == typeof(string)).ToList();

            // Fixed counts: adding or removing a resource type or text property makes these fail
            // until updated.
            Assert.Equal(7, types.Length);
            Assert.Equal(313, properties.Count);
            // The property name is the failure message, pointing at the empty text.
            Assert.All(properties, p => Assert.False(string.IsNullOrWhiteSpace((string)p.GetValue(null)), p.Name));
            // The error texts are keyed by the server's error codes.
            Assert.All(typeof(ErrorCode).GetFields().Where(f => f.IsLiteral), f => Assert.NotNull(ErrorResource.ResourceManager.GetString((string)f.GetValue(null))));
        }
    }
}
