# Writes the sequence's unattend file to Windows\Panther of the operating system volume, with %NETCIM.HostName%
# and %NETCIM.<variable>% replaced by the host name and the sequence variables.
$e = $NetCimScriptEnvironment
$content = (Get-Content -LiteralPath $e.UnattendXmlFilePath -Raw).Replace('%NETCIM.HostName%', $e.HostName)
if ($e.Variables) {
    $variables = if ($e.Variables -is [System.Collections.IDictionary]) { $e.Variables.GetEnumerator() | ForEach-Object { [pscustomobject]@{ Name = $_.Key; Value = $_.Value } } } else { $e.Variables.PSObject.Properties }
    foreach ($variable in $variables) { $content = $content.Replace("%NETCIM.$($variable.Name)%", "$($variable.Value)") }
}
$folder = Join-Path $e.OSVolumeRootPath 'Windows\Panther'
New-Item -ItemType Directory -Force -Path $folder | Out-Null
Set-Content -LiteralPath (Join-Path $folder 'unattend.xml') -Value $content
Remove-Item -LiteralPath $e.UnattendXmlFilePath
