/*
 * Checks that LantavoServiceArgumentNullFaultDetail, built from an ArgumentNullException, keeps
 * its exception type name, message and parameter name through a DataContractSerializer round trip.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using De.Lantavo.Exceptions;
using Xunit;

namespace De.Lantavo.Common.Tests
{
    public class LantavoServiceFaultDetailTests
    {
        [Fact]
        public void ArgumentNullFaultDetail_KeepsTypeMessageAndParamNameThroughSerialization()
        {
            var detail = new LantavoServiceArgumentNullFaultDetail(new ArgumentNullException("templateId", "Template missing."));

            // The serializer is declared for the base type with the derived type as a known type,
            // so reading back yields the derived type.
            var serializer = new DataContractSerializer(typeof(LantavoServiceFaultDetail), new[] { typeof(LantavoServiceArgumentNullFaultDetail) });
            var stream = new MemoryStream();
            serializer.WriteObject(stream, detail);
            stream.Position = 0;
            var received = Assert.IsType<LantavoServiceArgumentNullFaultDetail>(serializer.ReadObject(stream));

            Assert.Equal("System.ArgumentNullException", received.TypeFullName);
            Assert.Equal(detail.Message, received.Message);
            Assert.Equal("templateId", received.ParamName);
        }
    }
}
