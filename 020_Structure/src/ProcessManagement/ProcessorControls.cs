/*
 * Pins the current process to a single CPU core, coordinating with other processes through named
 * mutexes, and restores the all-core mask on request. Setting IsSingleCoreMode to true walks mutex
 * names with suffixes 0, 1, 2 and so on. It keeps the first mutex it can take within one
 * millisecond and pins the process to that index modulo the core count. Setting it to false
 * releases that mutex and restores the default mask. The held mutex stays in _currentMutex between
 * the two calls, and Lock serializes toggles.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Structure.ProcessManagement;

public static class ProcessorControls
{
    private static readonly Lock Lock = new();
    private static readonly Process AppProcess = Process.GetCurrentProcess();
    /// <summary>
    /// Capped at 63 so the shift below stays under the sign bit of a long; with 8 cores the default
    /// mask is (1 &lt;&lt; 8) - 1 = 255.
    /// </summary>
    private static readonly int ProcessorCount = Math.Min(Environment.ProcessorCount, 63);
    private static readonly IntPtr DefaultAffinity = (IntPtr)((1L << ProcessorCount) - 1);

    private static Mutex _currentMutex;

    public static bool IsSingleCoreMode
    {
        get => _isSingleCoreMode;
        set => SetSingleCoreMode(value);
    }

    private static bool _isSingleCoreMode;

    /// <summary>
    /// Setting the value it already has does nothing, so a repeated true never takes a second
    /// mutex.
    /// </summary>
    private static void SetSingleCoreMode(bool newValue)
    {
        using Lock.Scope _ = Lock.EnterScope();

        if (_isSingleCoreMode == newValue)
        {
            return;
        }

        if (newValue)
        {
            SetProcessorAffinity();
        }
        else
        {
            RestoreDefaultProcessorAffinity();
        }

        _isSingleCoreMode = newValue;
    }

    private static void RestoreDefaultProcessorAffinity()
    {
        // A Mutex is owned by the thread that acquired it, so this must run on the thread that ran
        // SetProcessorAffinity.
        _currentMutex?.ReleaseMutex();
        _currentMutex?.Dispose();
        AppProcess.ProcessorAffinity = DefaultAffinity;
    }

    private static void SetProcessorAffinity()
    {
        int affinity = -1;
        bool hasHandle = false;

        // Each pass creates or opens the next name; an unowned mutex is disposed and the loop
        // moves on.
        while (!hasHandle)
        {
            string mutexName = typeof(DBA).FullName + "_" + ++affinity;
            _currentMutex = new Mutex(false, mutexName, out bool createdNewMutex);
            // The creating process grants everyone full control, so processes under other accounts
            // can open the same name. Mutex security exists on Windows only.
            if (createdNewMutex && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                MutexSecurity mSec = new MutexSecurity();
                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl, AccessControlType.Allow);
                mSec.AddAccessRule(rule);
                _currentMutex.SetAccessControl(mSec);
            }

            try
            {
                hasHandle = _currentMutex.WaitOne(1);
                // Names wrap over the cores: with 4 cores, suffix 5 gives core 1 and mask 1 << 1 =
                // 2.
                int cpuCoreIndex = affinity % ProcessorCount;
                long cpuCoreAffinityMask = 1L << cpuCoreIndex;
                AppProcess.ProcessorAffinity = (IntPtr)cpuCoreAffinityMask;
            }
            catch
            {
                if (hasHandle)
                {
                    throw;
                }
            }
            finally
            {
                if (!hasHandle)
                {
                    _currentMutex.Dispose();
                }
            }
        }
    }
}
