# Copies the boot manager files of the virtual OS to the boot volume.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
$firmware = if ([int]$e.FirmwareType -eq 1) { 'UEFI' } else { 'BIOS' }
Invoke-Tool bcdboot (Join-Path $e.OSVolumeRootPath 'Windows') /s $e.BootVolumeRootPath /f $firmware | Out-Null
