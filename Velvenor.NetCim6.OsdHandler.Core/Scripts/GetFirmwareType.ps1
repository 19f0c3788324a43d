# Legacy or Uefi: in WinPE from PEFirmwareType (1 BIOS, 2 UEFI), in Windows from the firmware_type variable.
. (Join-Path $NetCimScriptEnvironment.ScriptPath 'Common.ps1')
if ([int]$NetCimScriptEnvironment.Context -eq 1) {
    $value = Invoke-Tool reg query 'HKLM\System\CurrentControlSet\Control' /v PEFirmwareType
    if ("$value" -match 'PEFirmwareType\s+REG_DWORD\s+0x2') { 'Uefi' } else { 'Legacy' }
}
elseif ($env:firmware_type -eq 'UEFI') { 'Uefi' } else { 'Legacy' }
