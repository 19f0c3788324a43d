# Partitions disk 0 for netCIM: a boot volume (Boot; the EFI system partition under UEFI) and the netCIM volume
# over the rest, then lays out the netCIM root directory with its marker file NetCimRoot.dat: at the volume's root,
# or under native boot in Windows\netCIM of the Windows that is applied to the volume.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$lines = 'select disk 0', 'clean'
if ([int]$NetCimScriptEnvironment.FirmwareType -eq 1) {
    $lines += 'convert gpt', 'create partition efi size=500', 'format quick fs=fat32 label=Boot', 'assign letter=S', 'create partition msr size=16'
}
else {
    $lines += 'create partition primary size=500', 'format quick fs=ntfs label=Boot', 'active', 'assign letter=S'
}
$lines += 'create partition primary', 'format quick fs=ntfs label=netCIM', 'assign letter=N'
Invoke-DiskPart $lines | Out-Null

$root = Get-VolumeRootPath (Get-Volume -FileSystemLabel netCIM)
if ($NetCimScriptEnvironment.NativeBootEnabled) { $root = Join-Path $root 'Windows\netCIM' }
foreach ($folder in 'Bin', 'Cfg', 'Data', 'Log', 'Pkg', 'Tmp') {
    New-Item -ItemType Directory -Force -Path (Join-Path $root $folder) | Out-Null
}
Set-Content -LiteralPath (Join-Path $root 'NetCimRoot.dat') -Value 'netCIM'
