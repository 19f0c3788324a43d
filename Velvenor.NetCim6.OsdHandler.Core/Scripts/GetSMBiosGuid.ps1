# The SMBIOS UUID of this computer.
(Get-CimInstance -ClassName Win32_ComputerSystemProduct).UUID
