# Runs one script for the System.Management.Automation stand-in: sets the runspace's variables from a JSON file,
# runs the script in a child scope and writes each record as one line "<kind> <json>": O output, E error,
# W warning, V verbose, D debug, X the terminating error that failed the script.
param($VariablesFile, $ScriptFile)
foreach ($__p in (Get-Content -LiteralPath $VariablesFile -Raw | ConvertFrom-Json).PSObject.Properties) {
    Set-Variable -Name $__p.Name -Value $__p.Value
}
# Off Windows, PowerShell has no execution policy (every script runs unrestricted) and Set-ExecutionPolicy only
# refuses: what it would set holds already.
if (-not $IsWindows) { function Set-ExecutionPolicy {} }
function __Send($Kind, $Value) {
    [Console]::Out.WriteLine($Kind + ' ' + (ConvertTo-Json -InputObject $Value -Compress -Depth 4))
}
try {
    & ([scriptblock]::Create((Get-Content -LiteralPath $ScriptFile -Raw))) *>&1 | ForEach-Object {
        if ($_ -is [System.Management.Automation.ErrorRecord]) { __Send E $_.Exception.Message }
        elseif ($_ -is [System.Management.Automation.WarningRecord]) { __Send W $_.Message }
        elseif ($_ -is [System.Management.Automation.VerboseRecord]) { __Send V $_.Message }
        elseif ($_ -is [System.Management.Automation.DebugRecord]) { __Send D $_.Message }
        elseif ($_ -isnot [System.Management.Automation.InformationRecord]) { __Send O $_ }
    }
}
catch {
    __Send X $_.Exception.Message
    exit 1
}
