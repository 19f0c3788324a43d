# Captures the virtual OS volume into VirtualOS.wim in the temp folder (native boot).
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
Invoke-Tool dism /Capture-Image "/ImageFile:$(Join-Path $e.NetCimTempPath 'VirtualOS.wim')" "/CaptureDir:$($e.VirtualOSOSVolumeRootPath)" /Name:VirtualOS `
    "/LogPath:$(Join-Path $e.NetCimLogPath 'CreateVirtualOSImage.log')" | Out-Null
