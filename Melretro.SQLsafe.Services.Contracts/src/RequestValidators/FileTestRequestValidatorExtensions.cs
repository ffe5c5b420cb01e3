/*
 * Adds a check on FileTestRequest that throws ArgumentException when FilePaths is null or empty.
 */
using System;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace Melretro.SQLsafe.Services.Contracts.RequestValidators
{
    public static class FileTestRequestValidatorExtensions
    {
        public static void AssertIsValid(this FileTestRequest request)
        {
            // A null request itself gives a NullReferenceException here, not an ArgumentException.
            if (request.FilePaths == null || request.FilePaths.Length == 0)
            {
                throw new ArgumentException("At least one file should be provided.");
            }
        }
    }
}
