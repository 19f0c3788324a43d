# Mounts the netCIM volume at Windows\netCIM of the virtual OS volume, where the handler and its data are found
# from Windows.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$mountPoint = Join-Path $NetCimScriptEnvironment.VirtualOSOSVolumeRootPath 'Windows\netCIM\'
New-Item -ItemType Directory -Force -Path $mountPoint | Out-Null
Invoke-Tool mountvol $mountPoint (Get-Volume -FileSystemLabel netCIM).Path | Out-Null
