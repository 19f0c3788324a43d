/*
 * Checks three pieces of the shared contracts. It round-trips exceptions through WcfFaultMessage
 * with a DataContractSerializer, checks the messages HostGroupAttributes.Validate reports, and
 * checks that OptionVariable rejects duplicate option names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Xunit;

namespace Velvenor.NetCim6.Common.Tests
{
    public class CommonTests
    {
        [Theory]
        [InlineData("HostNameAlreadyExists", "pc01")]
        [InlineData(null, "LicenseExpired")]
        public void FaultCarriesTheTypedException(string errorCode, string message)
        {
            // A null error code selects the licensing exception, which carries only a message.
            NetCimException sent = errorCode != null ? new NetCimBusinessException(errorCode, message) : (NetCimException)new NetCimLicensingException(message);
            var serializer = new DataContractSerializer(typeof(WcfFaultMessage));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new WcfFaultMessage(sent));
            // Rewinds the stream so ReadObject starts at the serialized fault.
            stream.Position = 0;

            var received = ((WcfFaultMessage)serializer.ReadObject(stream)).GetException();

            Assert.IsType(sent.GetType(), received);
            Assert.Equal(message, received.Message);
            // For the licensing case, both sides are null, so the check still passes.
            Assert.Equal(errorCode, (received as NetCimBusinessException)?.ErrorCode);
        }

        [Theory]
        [InlineData("Lab", new[] { 1, 1 }, new[] { 1, 2 }, "DuplicateContentServerID,MoreThanOneDeploymentSequenceAssignmentDefined")]
        [InlineData(null, new[] { 1 }, new[] { 1 }, "InvalidHostGroupName")]
        [InlineData("Lab", new[] { 1, 2 }, new[] { 1 }, "")]
        public void HostGroupValidation(string name, int[] contentServerIDs, int[] sequenceIDs, string errors)
        {
            var attributes = new HostGroupAttributes
            {
                Name = name,
                NativeBootEnabled = true,
                HostPassword = new HashValue(),
                ContentServerIDs = contentServerIDs,
                DeploymentSequenceAssignments = sequenceIDs.Select(x => new DeploymentSequenceAssignment { DeploymentSequenceID = x }).ToList()
            };

            // The messages are joined with commas, and an empty string means the attributes are
            // valid. For example, the first row repeats content server 1 and has two sequence
            // assignments, so it reports both errors in that order.
            Assert.Equal(errors, string.Join(",", attributes.Validate().Select(x => x.ErrorMessage)));
        }

        [Fact]
        public void UniqueNamingListRefusesADuplicateName()
        {
            // Two options named Pro trigger an ArgumentException from the constructor.
            Assert.Throws<ArgumentException>(() => new OptionVariable("Edition", new Option("Pro"), new Option("Pro")));
        }
    }
}
