# Creates the sequence's data disk anew (s<ID>.vhdx in the data disk folder, expandable up to the size in GB) with
# one NTFS volume labelled Data.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
New-Item -ItemType Directory -Force -Path $e.DataDiskDirectoryPath | Out-Null
$file = Join-Path $e.DataDiskDirectoryPath "s$($e.OsdSequenceID).vhdx"
Remove-Item -LiteralPath $file -Force -ErrorAction SilentlyContinue
Invoke-DiskPart "create vdisk file=`"$file`" maximum=$($e.MaximumSizeInGigaBytes * 1024) type=expandable", "select vdisk file=`"$file`"",
    'attach vdisk', 'create partition primary', 'format quick fs=ntfs label=Data', 'detach vdisk' | Out-Null
