/*
 * Supplies a newly generated GUID as a string on each call.
 */
using System;
using NetConnectors.Interfaces;

namespace NetConnectors.Helpers
{
    internal class GuidGenerator : IGuidGenerator
    {
        public string GenerateGuidAsString() => Guid.NewGuid().ToString();
    }
}
