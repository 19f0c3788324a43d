# Attaches a virtual OS disk of the package and answers the root path of its volume.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
$path = Get-VirtualDiskPath $e.VirtualOSPackagePath $e.VirtualOSVersion $e.OsdSequenceID ([int]$e.Type)
$access = if ($e.ReadOnly) { 'ReadOnly' } else { 'ReadWrite' }
Get-VolumeRootPath (Mount-DiskImage -ImagePath $path -Access $access -PassThru | Get-Volume)
