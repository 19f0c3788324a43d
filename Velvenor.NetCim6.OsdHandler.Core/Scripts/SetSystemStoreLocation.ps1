# Makes the boot volume hold the system store under UEFI; under BIOS the active boot volume holds it already.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
if ([int]$e.FirmwareType -eq 1) { Invoke-Tool bcdedit /sysstore $e.BootVolumeRootPath.TrimEnd('\') | Out-Null }
