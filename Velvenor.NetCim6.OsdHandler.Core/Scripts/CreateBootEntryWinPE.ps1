# Adds the boot entry "netCIM" that starts the boot image's WinPE from the netCIM volume as a RAM disk.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
$index = $e.BootImagePackageRealPath.IndexOf('\Pkg\')
$volume = $e.BootImagePackageRealPath.Substring(0, [Math]::Max($index, 0))
$folder = $e.BootImagePackageRealPath.Substring([Math]::Max($index, 0))
Invoke-Tool bcdedit /create '{ramdiskoptions}' /d 'netCIM RAM disk' | Out-Null
Invoke-Tool bcdedit /set '{ramdiskoptions}' ramdisksdidevice "partition=$volume" | Out-Null
Invoke-Tool bcdedit /set '{ramdiskoptions}' ramdisksdipath "$folder\boot\boot.sdi" | Out-Null
$id = [regex]::Match((Invoke-Tool bcdedit /create /d netCIM /application osloader), '\{[0-9a-fA-F-]{36}\}').Value
$winload = if ([int]$e.FirmwareType -eq 1) { '\windows\system32\boot\winload.efi' } else { '\windows\system32\boot\winload.exe' }
foreach ($setting in @(('device', "ramdisk=[$volume]$folder\sources\boot.wim,{ramdiskoptions}"), ('osdevice', "ramdisk=[$volume]$folder\sources\boot.wim,{ramdiskoptions}"),
        ('path', $winload), ('systemroot', '\windows'), ('winpe', 'yes'), ('detecthal', 'yes'))) {
    Invoke-Tool bcdedit /set $id $setting[0] $setting[1] | Out-Null
}
Invoke-Tool bcdedit /displayorder $id /addlast | Out-Null
if ($e.IsDefault) { Invoke-Tool bcdedit /default $id | Out-Null }
