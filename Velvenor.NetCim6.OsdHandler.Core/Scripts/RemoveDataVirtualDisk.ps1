# Deletes the sequence's data disk.
$e = $NetCimScriptEnvironment
Remove-Item -LiteralPath (Join-Path $e.DataDiskDirectoryPath "s$($e.OsdSequenceID).vhdx") -Force -ErrorAction SilentlyContinue
