# Creates the sequence's customized disk anew as a differencing disk of the generalized disk.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
$parent = Get-VirtualDiskPath $e.VirtualOSPackagePath $e.VirtualOSVersion 0 1
$file = Join-Path $e.VirtualOSPackagePath ((Get-VirtualDiskFileName $e.VirtualOSVersion $e.OsdSequenceID 2) + [System.IO.Path]::GetExtension($parent))
Remove-Item -LiteralPath $file -Force -ErrorAction SilentlyContinue
Invoke-DiskPart "create vdisk file=`"$file`" parent=`"$parent`"" | Out-Null
