# Deletes every boot loader entry of the system store, leaving the boot manager.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
foreach ($line in (Invoke-Tool bcdedit /enum osloader)) {
    if ($line -match '^identifier\s+(\{[0-9a-fA-F-]{36}\})') { Invoke-Tool bcdedit /delete $Matches[1] /f | Out-Null }
}
