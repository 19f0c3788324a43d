# Removes what starts the handler from Windows setup: the setup scripts and the CmdLine of HKLM\SYSTEM\Setup, in
# the offline SYSTEM hive of the volume when MountRegistry is set, else in this Windows.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
foreach ($file in 'Windows\Setup\Scripts\SetupComplete.cmd', 'Windows\Setup\Scripts\ErrorHandler.cmd') {
    Remove-Item -LiteralPath (Join-Path $e.OSVolumeRootPath $file) -Force -ErrorAction SilentlyContinue
}
$removeHook = {
    param($system)
    & reg delete "$system\Setup" /v CmdLine /f 2>&1 | Out-Null
    Invoke-Tool reg add "$system\Setup" /v SetupType /t REG_DWORD /d 0 /f | Out-Null
}
if ($e.MountRegistry) { Invoke-OfflineHive (Join-Path $e.OSVolumeRootPath 'Windows\System32\config\SYSTEM') $removeHook }
else { & $removeHook 'HKLM\SYSTEM' }
