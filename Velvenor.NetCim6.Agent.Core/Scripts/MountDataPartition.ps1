# Attaches the data partition's virtual disk $NetCimScriptEnvironment.DataPartitionFilePath and mounts its volume
# (DataPartitionVolumePath) at the drive letter DataPartitionDriveLetter.
$ErrorActionPreference = 'Stop'
$environment = $NetCimScriptEnvironment
$script = New-TemporaryFile
try {
    Set-Content -LiteralPath $script -Value "select vdisk file=`"$($environment.DataPartitionFilePath)`"", 'attach vdisk'
    diskpart /s $script
    if ($LASTEXITCODE -ne 0) { throw "diskpart could not attach $($environment.DataPartitionFilePath) ($LASTEXITCODE)." }
}
finally {
    Remove-Item -LiteralPath $script
}
mountvol "$($environment.DataPartitionDriveLetter):" $environment.DataPartitionVolumePath
if ($LASTEXITCODE -ne 0) { throw "mountvol could not mount $($environment.DataPartitionVolumePath) ($LASTEXITCODE)." }
