/*
 * Declares disposable thread-access checking with a violation event, and a timezone check.
 */
using System;

namespace SympholightCore.AppConfiguration
{
    public interface IThreadAccessProtection : IDisposable
    {
        event EventHandler ThreadAccessViolationOccured;
        void CheckThreadAccessViolation();
    }

    public interface ITimezoneUpdateCheck
    {
        void PerformCheck();
    }
}
