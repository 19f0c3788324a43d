# Removes a volume mount point.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
Invoke-Tool mountvol $NetCimScriptEnvironment.MountPointPath /D | Out-Null
