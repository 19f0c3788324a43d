# Detaches a virtual OS disk of the package.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
Dismount-DiskImage -ImagePath (Get-VirtualDiskPath $e.VirtualOSPackagePath $e.VirtualOSVersion $e.OsdSequenceID ([int]$e.Type)) | Out-Null
