# Sets the boot menu timeout in seconds.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
Invoke-Tool bcdedit /timeout $NetCimScriptEnvironment.Timeout | Out-Null
