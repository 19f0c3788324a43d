# Applies VirtualOS.wim of the temp folder to the netCIM volume and deletes it (native boot).
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
$image = Join-Path $e.NetCimTempPath 'VirtualOS.wim'
Invoke-Tool dism /Apply-Image "/ImageFile:$image" /Index:1 "/ApplyDir:$($e.NetCimVolumeRootPath)" "/LogPath:$(Join-Path $e.NetCimLogPath 'ApplyVirtualOSImage.log')" | Out-Null
Remove-Item -LiteralPath $image -Force
