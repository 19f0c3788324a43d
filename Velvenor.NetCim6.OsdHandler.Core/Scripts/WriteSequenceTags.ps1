# Writes the sequence tags that the agent reads (HKLM\SOFTWARE\Velvenor\netCIM\Config) into the offline SOFTWARE
# hive of the sequence's operating system volume.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
$e = $NetCimScriptEnvironment
$letter = if ($e.DataPartitionDriveLetter) { "$($e.DataPartitionDriveLetter)" } else { '' }
$dataPath = if ($letter) { Join-Path $e.DataDiskDirectoryPath "s$($e.OsdSequenceID).vhdx" } else { '' }
$values = @(
    ('SequenceID', 'REG_DWORD', $e.OsdSequenceID),
    ('SequenceName', 'REG_SZ', $e.OsdSequenceName),
    ('SequenceCompleted', 'REG_DWORD', [int][bool]$e.SequenceCompleted),
    ('HostGroupName', 'REG_SZ', $e.HostGroupName),
    ('VirtualOSName', 'REG_SZ', $e.VirtualOSName),
    ('VirtualOSVersion', 'REG_DWORD', $e.VirtualOSVersion),
    ('VirtualOSVersionLastModified', 'REG_QWORD', ([datetime]$e.VirtualOSVersionLastModified).ToBinary()),
    ('VirtualOSBoot', 'REG_DWORD', [int][bool]$e.VirtualOSBoot),
    ('DataPartitionDriveLetter', 'REG_SZ', $letter),
    ('DataPartitionPath', 'REG_SZ', $dataPath))
Invoke-OfflineHive (Join-Path $e.OSVolumeRootPath 'Windows\System32\config\SOFTWARE') {
    param($software)
    foreach ($value in $values) {
        Invoke-Tool reg add "$software\Velvenor\netCIM\Config" /v $value[0] /t $value[1] /d "$($value[2])" /f | Out-Null
    }
}
