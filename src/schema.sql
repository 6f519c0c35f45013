CREATE TABLE hd_huella_digital (
    scurp varchar(18) NOT NULL,
    imano integer NOT NULL,
    idedo integer NOT NULL,
    bhuella bytea NOT NULL
);

CREATE TABLE personal_huella_digital (
    scurp varchar(18) NOT NULL,
    icvemano integer NOT NULL,
    icvededo integer NOT NULL,
    bhuella bytea NOT NULL
);
