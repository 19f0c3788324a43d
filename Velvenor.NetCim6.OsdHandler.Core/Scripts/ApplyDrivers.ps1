# Adds the drivers of the driver collection package to the offline Windows of the sequence.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
Invoke-Tool dism "/Image:$($e.OSVolumeRootPath)" /Add-Driver "/Driver:$($e.DriverCollectionPackagePath)" /Recurse `
    "/ScratchDir:$($e.NetCimTempPath)" "/LogPath:$(Join-Path $e.NetCimLogPath "ApplyDrivers_s$($e.OSDSequenceID).log")" | Out-Null
