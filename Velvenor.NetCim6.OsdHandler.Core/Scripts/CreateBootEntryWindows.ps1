# Adds a Windows boot entry named after the sequence: from a virtual OS disk of the package (VHD boot), or under
# native boot from the operating system volume.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
if ($e.NativeBootEnabled) {
    $device = 'partition=' + $e.OSVolumeRootPath.TrimEnd('\')
}
else {
    $type = @{ None = 0; Generalized = 1; Customized = 2; Work = 3 }[$e.Type]
    $file = Get-VirtualDiskPath $e.VirtualOSPackagePath $e.VirtualOSVersion $e.OsdSequenceID $type
    $device = 'vhd=[' + $file.Substring(0, 2) + ']' + $file.Substring(2)
}
$id = [regex]::Match((Invoke-Tool bcdedit /create /d $e.Name /application osloader), '\{[0-9a-fA-F-]{36}\}').Value
$winload = if ($e.FirmwareType -eq 'Uefi') { '\Windows\system32\winload.efi' } else { '\Windows\system32\winload.exe' }
foreach ($setting in @(('device', $device), ('osdevice', $device), ('path', $winload), ('systemroot', '\Windows'), ('detecthal', 'yes'))) {
    Invoke-Tool bcdedit /set $id $setting[0] $setting[1] | Out-Null
}
Invoke-Tool bcdedit /displayorder $id /addlast | Out-Null
if ($e.IsDefault) { Invoke-Tool bcdedit /default $id | Out-Null }
