# Starts the boot entry with the given description at the next boot only.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$id = $null
foreach ($line in (Invoke-Tool bcdedit /enum osloader)) {
    if ($line -match '^identifier\s+(\{[0-9a-fA-F-]{36}\})') { $candidate = $Matches[1] }
    elseif ($line -match '^description\s+(.*)$' -and $Matches[1].Trim() -eq $NetCimScriptEnvironment.OSName) { $id = $candidate }
}
if (-not $id) { throw "No boot entry '$($NetCimScriptEnvironment.OSName)'" }
Invoke-Tool bcdedit /bootsequence $id | Out-Null
