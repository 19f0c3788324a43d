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

Export-ModuleMember -Function Get-CimInstance
