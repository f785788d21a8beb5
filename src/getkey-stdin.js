// Registers the Developer Mode key for Install: reads the passphrase line from stdin and hands it to
// "ares-novacom.cmd --getkey" on its stdin, so it never stands in a command line. Prints
// SHAHTV_KEY_REGISTERED only when that command succeeded; otherwise exits non-zero.
var childProcess = require("child_process");
var path = require("path");

var input = "";
process.stdin.setEncoding("utf8");
process.stdin.on("data", function (chunk) { input += chunk; });
process.stdin.on("end", function () {
    var passphrase = input.split(/\r?\n/)[0];
    var result = childProcess.spawnSync("\"" + path.join(__dirname, "ares-novacom.cmd") + "\"", ["--device", "shahtv_auto", "--getkey"], { shell: true, input: passphrase + "\n", encoding: "utf8" });
    process.stdout.write(result.stdout || "");
    process.stderr.write(result.stderr || "");
    if (result.status !== 0) process.exit(1);
    console.log("SHAHTV_KEY_REGISTERED");
});
