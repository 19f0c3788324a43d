# In WinPE, makes the handler's local log folder (%SystemRoot%\NetCim\Log) for its log file and log database;
# in Windows that path is on the netCIM volume.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
if ([int]$NetCimScriptEnvironment.Context -eq 1) {
    New-Item -ItemType Directory -Force -Path (Join-Path $env:SYSTEMROOT 'NetCim\Log') | Out-Null
}
