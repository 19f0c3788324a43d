# Writes this computer's SMBIOS UUID, by which the netCIM server knows the host.
(Get-CimInstance -ClassName Win32_ComputerSystemProduct).UUID
