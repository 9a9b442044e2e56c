// The script that example.proj lints and minifies.
function greet(name) {
    var text = "Hello, " + name;
    if (name == "") {
        text = "Hello";
    }
    count = text.length;
    return text;
}
