# Answers four lines: boot volume root, netCIM volume root, netCIM root directory, its real path. In WinPE the
# volumes are found by label (Boot, netCIM); in a virtual OS the netCIM volume is mounted at %SystemRoot%\netCIM and
# the boot volume at %SystemDrive%\netCIMBoot, and the root directory is reached by the volume path, which stays
# when the mount points are removed; a natively booted Windows runs from the netCIM volume. Before the disk is
# prepared all four are empty.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$netCimVolume = Get-Volume -FileSystemLabel netCIM -ErrorAction SilentlyContinue
$bootVolume = Get-Volume -FileSystemLabel Boot -ErrorAction SilentlyContinue
if (-not $netCimVolume -or -not $bootVolume) {
    # A disk not yet prepared: no paths.
    '', '', '', ''
    return
}

# Under native boot the root directory is Windows\netCIM of the netCIM volume.
$native = Test-Path -LiteralPath (Join-Path $netCimVolume.Path 'Windows\netCIM\NetCimRoot.dat')
if ([int]$NetCimScriptEnvironment.Context -eq 1) {
    $netCimRoot = Get-VolumeRootPath $netCimVolume
    Get-VolumeRootPath $bootVolume
    $netCimRoot
    if ($native) {
        Join-Path $netCimRoot 'Windows\netCIM'
        Join-Path $netCimVolume.Path 'Windows\netCIM'
    }
    else {
        $netCimRoot
        $netCimVolume.Path
    }
}
else {
    $bootMountPoint = Join-Path $env:SystemDrive 'netCIMBoot\'
    if (-not (Test-Path -LiteralPath $bootMountPoint)) {
        New-Item -ItemType Directory -Path $bootMountPoint | Out-Null
        Invoke-Tool mountvol $bootMountPoint $bootVolume.Path | Out-Null
    }
    $bootMountPoint
    if ($native) {
        # This Windows runs from the netCIM volume.
        Join-Path $env:SystemDrive '\'
        Join-Path $env:SYSTEMROOT 'netCIM'
        Join-Path $netCimVolume.Path 'Windows\netCIM'
    }
    else {
        Join-Path $env:SYSTEMROOT 'netCIM\'
        $netCimVolume.Path
        $netCimVolume.Path
    }
}
