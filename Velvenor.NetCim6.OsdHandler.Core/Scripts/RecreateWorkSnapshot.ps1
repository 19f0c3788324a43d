# Creates the work disk as a differencing disk of the customized disk.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
Invoke-DiskPart "create vdisk file=`"$($e.WorkFilePath)`" parent=`"$($e.CustomizedFilePath)`"" | Out-Null
