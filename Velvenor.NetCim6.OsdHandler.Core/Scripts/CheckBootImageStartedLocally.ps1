# True when this WinPE was started from a RAM disk on a local partition rather than over the network.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
[string](((Invoke-Tool bcdedit /enum '{current}') -match 'ramdisk=\[[A-Za-z]:\]').Count -gt 0)
