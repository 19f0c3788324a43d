# Makes the boot entry whose description is $NetCimScriptEnvironment.OSName the target of the next restart only.
$ErrorActionPreference = 'Stop'
$name = $NetCimScriptEnvironment.OSName
$entry = $null
foreach ($line in (bcdedit /enum osloader /v)) {
    if ($line -match '^identifier\s+(\{.+\})') { $identifier = $Matches[1] }
    elseif ($line -match '^description\s+(.+)$' -and $Matches[1].Trim() -eq $name) { $entry = $identifier }
}
if (-not $entry) { throw "No boot entry named '$name'." }
bcdedit /bootsequence $entry
if ($LASTEXITCODE -ne 0) { throw "bcdedit /bootsequence $entry failed ($LASTEXITCODE)." }
