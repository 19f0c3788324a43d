# Stands in for the Windows cmdlets and CIM classes that PowerShell on Linux lacks. Found through PSModulePath
# (the stubs folder on it); each call is recorded as "<cmdlet> <args>" in $env:WINDOWS_TOOLS_LOG.

function Write-ToolsLog([string] $Line) {
    if ($env:WINDOWS_TOOLS_LOG) { Add-Content -LiteralPath $env:WINDOWS_TOOLS_LOG -Value $Line }
}

# Win32_ComputerSystemProduct: the UUID is this machine's SMBIOS UUID, else its machine id.
function Get-CimInstance {
    param([Parameter(Mandatory, Position = 0)] [string] $ClassName)
    Write-ToolsLog "Get-CimInstance -ClassName $ClassName"
    switch ($ClassName) {
        'Win32_ComputerSystemProduct' {
            $uuid = if (Test-Path /sys/class/dmi/id/product_uuid) { Get-Content /sys/class/dmi/id/product_uuid } else { [guid]::ParseExact((Get-Content /etc/machine-id).Trim(), 'N').ToString() }
            [pscustomobject]@{ UUID = $uuid.Trim().ToUpperInvariant() }
        }
        default { throw "The CIM class $ClassName is not stood in." }
    }
}

# Volumes of disk 0 are the folders in $env:WINDOWS_TOOLS_LOG.disk (see diskpart), named by their label; a
# mounted virtual disk's volume is a folder in $env:WINDOWS_TOOLS_LOG.disk.vdisk named after the image's path.
# This machine gives them no drive letter, so their Path is the folder.
function Get-DiskFolder { if ($env:WINDOWS_TOOLS_LOG) { "$env:WINDOWS_TOOLS_LOG.disk" } else { Join-Path ([IO.Path]::GetTempPath()) 'windows-tools.disk' } }
function Get-VirtualDiskVolumeFolder([string] $ImagePath) { Join-Path "$(Get-DiskFolder).vdisk" ($ImagePath -replace '[\\/:]', '_') }

function Get-Volume {
    param([string] $FileSystemLabel, [Parameter(ValueFromPipeline)] $DiskImage)
    process {
        if ($DiskImage) {
            Write-ToolsLog "Get-Volume -DiskImage $($DiskImage.ImagePath)"
            $folder = Get-VirtualDiskVolumeFolder $DiskImage.ImagePath
            return [pscustomobject]@{ FileSystemLabel = ''; DriveLetter = $null; Path = "$folder/" }
        }
        Write-ToolsLog "Get-Volume -FileSystemLabel $FileSystemLabel"
        $folder = Join-Path (Get-DiskFolder) $FileSystemLabel
        if (-not $FileSystemLabel -or -not (Test-Path -LiteralPath $folder -PathType Container)) {
            Write-Error "No MSFT_Volume objects found with property 'FileSystemLabel' equal to '$FileSystemLabel'."
            return
        }
        [pscustomobject]@{ FileSystemLabel = $FileSystemLabel; DriveLetter = $null; Path = "$folder/" }
    }
}

function Mount-DiskImage {
    param([Parameter(Mandatory)] [string] $ImagePath, [string] $Access = 'ReadWrite', [switch] $PassThru)
    Write-ToolsLog "Mount-DiskImage -ImagePath $ImagePath -Access $Access"
    if (-not (Test-Path -LiteralPath $ImagePath -PathType Leaf)) { throw "The system cannot find the file specified: $ImagePath" }
    New-Item -ItemType Directory -Force -Path (Get-VirtualDiskVolumeFolder $ImagePath) | Out-Null
    if ($PassThru) { [pscustomobject]@{ ImagePath = $ImagePath; Attached = $true } }
}

function Dismount-DiskImage {
    param([Parameter(Mandatory)] [string] $ImagePath)
    Write-ToolsLog "Dismount-DiskImage -ImagePath $ImagePath"
    [pscustomobject]@{ ImagePath = $ImagePath; Attached = $false }
}

Export-ModuleMember -Function Get-CimInstance, Get-Volume, Mount-DiskImage, Dismount-DiskImage
