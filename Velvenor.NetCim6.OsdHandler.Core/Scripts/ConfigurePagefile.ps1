# Lets Windows manage the pagefile on any volume (a VHD-booted Windows can't page to its own virtual disk).
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
Invoke-OfflineHive (Join-Path $NetCimScriptEnvironment.OSVolumeRootPath 'Windows\System32\config\SYSTEM') {
    param($system)
    Invoke-Tool reg add "$system\ControlSet001\Control\Session Manager\Memory Management" /v PagingFiles /t REG_MULTI_SZ /d '?:\pagefile.sys' /f | Out-Null
}
