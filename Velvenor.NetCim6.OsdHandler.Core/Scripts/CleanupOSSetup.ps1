# In Windows after setup: removes the unattend file (it holds passwords) and the setup scripts.
foreach ($file in 'Panther\unattend.xml', 'Setup\Scripts\SetupComplete.cmd', 'Setup\Scripts\ErrorHandler.cmd') {
    Remove-Item -LiteralPath (Join-Path $env:SYSTEMROOT $file) -Force -ErrorAction SilentlyContinue
}
