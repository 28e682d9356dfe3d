# Removes BrainDeck for the current user. Uninstall.exe (Installer.Uninstall) writes this script to its own temp folder
# and starts it hidden; the browser profiles under %LOCALAPPDATA%\BrainDeck (cards, sign-in) are kept.
param([int]$InstallerProcessId)
$ErrorActionPreference = 'SilentlyContinue'
Wait-Process -Id $InstallerProcessId
function Same($a, $b) { [IO.Path]::GetFullPath($a).TrimEnd('\') -eq [IO.Path]::GetFullPath($b).TrimEnd('\') }
$folder = Join-Path $env:LOCALAPPDATA 'Programs\BrainDeck'
$startFolder = Join-Path ([Environment]::GetFolderPath('StartMenu')) 'Programs\BrainDeck'
$shell = New-Object -ComObject WScript.Shell
foreach ($link in (Join-Path $startFolder 'BrainDeck.lnk'), (Join-Path ([Environment]::GetFolderPath('DesktopDirectory')) 'BrainDeck.lnk')) {
    if ((Test-Path -LiteralPath $link) -and (Same $shell.CreateShortcut($link).TargetPath (Join-Path $folder 'BrainDeck.exe'))) { Remove-Item -LiteralPath $link -Force }
}
if ((Test-Path -LiteralPath $startFolder) -and -not (Get-ChildItem -LiteralPath $startFolder -Force)) { Remove-Item -LiteralPath $startFolder -Force }
foreach ($name in 'BrainDeck.exe', 'Uninstall.exe', 'BrainDeck.ico', 'install.json') { Remove-Item -LiteralPath (Join-Path $folder $name) -Force }
if ((Test-Path -LiteralPath $folder) -and -not (Get-ChildItem -LiteralPath $folder -Force)) { Remove-Item -LiteralPath $folder -Force }
$key = 'HKCU:\Software\Microsoft\Windows\CurrentVersion\Uninstall\BrainDeck'
$location = (Get-ItemProperty -LiteralPath $key -Name InstallLocation).InstallLocation
if ($location -and (Same $location $folder)) { Remove-Item -LiteralPath $key -Recurse -Force }
Remove-Item -LiteralPath $PSScriptRoot -Recurse -Force
