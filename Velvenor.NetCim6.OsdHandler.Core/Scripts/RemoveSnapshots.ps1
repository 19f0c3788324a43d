# Deletes the sequence's customized and work disks of the version.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
foreach ($type in 2, 3) {
    $name = Get-VirtualDiskFileName $e.VirtualOSVersion $e.OsdSequenceID $type
    Remove-Item -Path (Join-Path $e.VirtualOSPackagePath "$name.vhd*") -Force -ErrorAction SilentlyContinue
}
