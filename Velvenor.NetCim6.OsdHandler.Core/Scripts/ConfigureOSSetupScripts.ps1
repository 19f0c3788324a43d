# Has Windows setup start the handler when it ends: SetupComplete.cmd on success, ErrorHandler.cmd on failure.
$folder = Join-Path $NetCimScriptEnvironment.OSVolumeRootPath 'Windows\Setup\Scripts'
New-Item -ItemType Directory -Force -Path $folder | Out-Null
Set-Content -LiteralPath (Join-Path $folder 'SetupComplete.cmd') -Value '%SystemRoot%\netCIM\Bin\OsdHandler\OsdHandler.exe /ExecContext:WindowsSetupSuccess'
Set-Content -LiteralPath (Join-Path $folder 'ErrorHandler.cmd') -Value '%SystemRoot%\netCIM\Bin\OsdHandler\OsdHandler.exe /ExecContext:WindowsSetupError'
