# Copies the handler (the folder above its scripts) to Bin\OsdHandler under the netCIM root, from where Windows
# setup starts it.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$source = Split-Path -Parent $NetCimScriptEnvironment.ScriptPath
$target = Join-Path $NetCimScriptEnvironment.BinariesPath 'OsdHandler'
New-Item -ItemType Directory -Force -Path $target | Out-Null
Copy-Item -Path (Join-Path $source '*') -Destination $target -Recurse -Force
