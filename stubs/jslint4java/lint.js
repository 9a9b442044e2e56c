// Part of the jslint4java stand-in (see Main.java): lints the source read from standard input with
// jshint, under the options given as "name=value" arguments, and prints one
// "line<TAB>col<TAB>message" line per finding, or "option<TAB>name" for an option jshint refuses.
"use strict";

var JSHINT = require("jshint").JSHINT;

var options = {};
process.argv.slice(2).forEach(function (arg) {
    var name = arg.slice(0, arg.indexOf("=")), value = arg.slice(arg.indexOf("=") + 1);
    if (name === "predef") {
        options.predef = value.split(",");
    } else {
        options[name] = value === "true" ? true : Number(value);
    }
});

var chunks = [];
process.stdin.on("data", function (chunk) { chunks.push(chunk); });
process.stdin.on("end", function () {
    JSHINT(Buffer.concat(chunks).toString("utf8"), options);
    JSHINT.errors.forEach(function (error) {
        if (!error) {
            return;
        }
        if (error.code === "E001") {
            console.log("option\t" + error.b);
        } else {
            console.log(error.line + "\t" + error.character + "\t" + error.reason.replace(/\s+/g, " "));
        }
    });
});
