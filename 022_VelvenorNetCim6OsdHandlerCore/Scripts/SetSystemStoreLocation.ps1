# Makes the BCD store on the boot volume the system store.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
$store = if ([int]$e.FirmwareType -eq 1) { 'EFI\Microsoft\Boot\BCD' } else { 'Boot\BCD' }
Invoke-Tool bcdedit /store (Join-Path $e.BootVolumeRootPath $store) /sysstore | Out-Null
