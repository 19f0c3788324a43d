# Shared by the handler's scripts (dot-sourced from $NetCimScriptEnvironment.ScriptPath). Enum values arrive as
# their numbers: ExecContext WinPE 1, WindowsSetupSuccess 2, WindowsSetupError 4; FirmwareType Legacy 0, Uefi 1;
# VirtualOSFileType None 0, Generalized 1, Customized 2, Work 3.
$ErrorActionPreference = 'Stop'

# The root of a volume: its drive letter when it has one, else its volume path.
function Get-VolumeRootPath($Volume) {
    if ($Volume.DriveLetter) { "$($Volume.DriveLetter):\" } else { $Volume.Path }
}

# Runs a native tool and fails when it does.
function Invoke-Tool([string] $Tool) {
    $output = & $Tool @args 2>&1
    if ($LASTEXITCODE -ne 0) { throw "$Tool $args failed ($LASTEXITCODE): $output" }
    $output
}

# Runs a diskpart script given as lines.
function Invoke-DiskPart([string[]] $Lines) {
    $file = [System.IO.Path]::GetTempFileName()
    Set-Content -LiteralPath $file -Value $Lines
    try { Invoke-Tool diskpart /s $file } finally { Remove-Item -LiteralPath $file }
}

# File name of a virtual OS disk, e.g. 001.vhd, 001g.vhd, s12_001c.vhdx, s12_001w.vhdx.
function Get-VirtualDiskFileName([int] $Version, [int] $SequenceID, [int] $Type) {
    $sequence = if ($Type -ge 2) { "s$($SequenceID)_" } else { '' }
    '{0}{1:000}{2}' -f $sequence, $Version, @('', 'g', 'c', 'w')[$Type]
}

# The existing .vhd or .vhdx file of a virtual OS disk.
function Get-VirtualDiskPath([string] $PackagePath, [int] $Version, [int] $SequenceID, [int] $Type) {
    $name = Get-VirtualDiskFileName $Version $SequenceID $Type
    foreach ($extension in '.vhd', '.vhdx') {
        $path = Join-Path $PackagePath ($name + $extension)
        if (Test-Path -LiteralPath $path) { return $path }
    }
    throw "Virtual disk $name not found in $PackagePath"
}

# Loads a hive file of an offline Windows under HKLM\NetCimOffline, runs the block with that key, unloads it.
function Invoke-OfflineHive([string] $HiveFile, [scriptblock] $Block) {
    Invoke-Tool reg load HKLM\NetCimOffline $HiveFile | Out-Null
    try { & $Block 'HKLM\NetCimOffline' } finally { Invoke-Tool reg unload HKLM\NetCimOffline | Out-Null }
}
